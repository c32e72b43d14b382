using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A column and row location in the fractal cubby grid
/// </summary>
public class CubbyDataLocation 
{
	public int column;
	public int row;
}

/// <summary>
/// Fractal cubby grid data.  Data stored as a list of columns where each column is a List<int> with ids in it.
/// -1 indicates that the cubby slot is empty.
/// </summary>
public class CubbyData : ISaveable 
{
	public const int NUM_ROWS = 5;
	public const int EMPTY_VALUE = -1;
	private List<List<int>> _columns;

	public CubbyData() 
	{
		_columns = new List<List<int>>();
		// The grid starts with NUM_ROWS empty columns, which gives a 5x5 grid.
		for (int i = 0; i < NUM_ROWS; i++) 
		{
			AddNewColumn();
		}
	}
	
	public CubbyData(JSONNode initialData) : this() 
	{
		if (initialData != null) 
		{
			FromJSON(initialData);
		}
	}
	
	#region ISaveable implementation
	
	public JSONNode ToJSON()
	{
		// Saving trims the live grid as well, so calling ToJSON changes ColumnCount.
		TrimEmptyColumns();
		// Flattened column by column. Column c, row r lands at index c*5+r, so column 1, row 2 is
		// entry 7.
		JSONNode result = new JSONArray();
		foreach (List<int> column in _columns) {
			foreach (int cubbyContents in column) {
				result.Add(cubbyContents.ToString());
			}
		}
		return result;
	}
	
	
	public void FromJSON(JSONNode input) 
	{
		_columns = new List<List<int>>();
		JSONArray a = input as JSONArray;
		int i = 0;
		List<int> currentColumn = null;
		// Every NUM_ROWS entries starts a new column. A short trailing column keeps EMPTY_VALUE in
		// its unfilled rows. A non-array input leaves a null, and the loop throws.
		foreach (JSONNode cubbyNode in a) {
			if (i == 0) {
				AddNewColumn();
				currentColumn = _columns[_columns.Count - 1];
			}
			if (currentColumn != null) {
				currentColumn[i] = cubbyNode.AsInt;
			}
			i = (i + 1) % NUM_ROWS;
		}
	}
	
	#endregion
	
	
	// Returns the # of filled spots in the cubby grid
	public int CountZoombinis() 
	{
		int zoombiniCount = 0;
		foreach (List<int> column in _columns) 
		{
			foreach (int id in column) 
			{
				// Any id of 0 or more counts as filled.
				if (id > EMPTY_VALUE) 
				{
					zoombiniCount++;
				}
			}
		}
		return zoombiniCount;
	}
	
	
	// Returns the desired column, but returns an empty list if the column isn't in the data or the index is out of range
	public List<int> GetColumn(int index) 
	{
		List<int> result = new List<int>();
		if (index < _columns.Count && index > -1) 
		{
			// Returns the live column, so writes through it change the grid. For an out-of-range
			// index, the fresh empty list is not attached to anything.
			result = _columns[index];
		}
		return result;
	}
	
	// Returns the number of columns
	public int ColumnCount 
	{
		get 
		{
			return _columns.Count;
		}
	}

	
	public void AddNewColumn() 
	{
		List<int> newColumn = new List<int>();  // create new column
		for (int j = 0; j < NUM_ROWS; j++) 
		{
			newColumn.Add(EMPTY_VALUE);  // put things in the column
		}
		_columns.Add(newColumn); // add column to grid
	}


	public void AddNewColumnAtBeginning() 
	{
		List<int> newColumn = new List<int>();  // create new column
		for (int j = 0; j < NUM_ROWS; j++) 
		{
			newColumn.Add(EMPTY_VALUE);  // put things in the column
		}
		_columns.Insert(0, newColumn); // add column to grid
	}


	// puts a zoombini in the cubby based on row and column indices
	// returns true if it was successful (meaning the slot wasn't already taken
	public bool PutZoombiniInCubby(int columnIndex, int rowIndex, int zoombiniId) 
	{
		bool success = false;
		
		// extend _columns if necessary so there aren't null pointer exceptions
		if (columnIndex >= _columns.Count) 
		{
			// For example, with 5 columns and columnIndex 7, this adds 3 columns so that index 7
			// exists.
			int numNewCols = columnIndex - _columns.Count + 1;
			for (int i = 0; i < numNewCols; i++) 
			{
				AddNewColumn();
			}	
		}
		
		// acquire req'd column
		List<int> column = GetColumn(columnIndex);
		
		// if the column is NORMAL and NOT null and the space isn't taken
		if (column.Count == NUM_ROWS && column[rowIndex] == EMPTY_VALUE) 
		{
			column[rowIndex] = zoombiniId;
			success = true;
		}
		return success;
	}
	
	
	// take the zoombini out of the fractal grid based on the column and row values
	public void RemoveZoombiniFromCubby(int columnIndex, int rowIndex) 
	{
		if (columnIndex < _columns.Count)
		{
			List<int> column = _columns[columnIndex];
			if (rowIndex < column.Count) 
			{
				column[rowIndex] = EMPTY_VALUE;
			}
		}
	}


	// Trim unnecessary columns.  Remove columns from the beginning of the _columns list while
	// the first 2 columns are both empty, then from the end while the last 2 columns are both empty.
	public void TrimEmptyColumns() 
	{
		// A column is removed only while its neighbour is also empty, so one empty column stays at
		// each edge. An all-empty grid trims down to a single column.
		bool removedColumn = true;
		while (removedColumn) 
		{
			removedColumn = false;
			if (_columns.Count >= 2) 
			{
				bool column0empty = ColumnIsEmpty(0);
				bool column1empty = ColumnIsEmpty(1);
				if (column0empty && column1empty) 
				{
					_columns.RemoveAt(0);
					removedColumn = true;
				}
			}
		}
		
		removedColumn = true;
		while (removedColumn) 
		{
			removedColumn = false;
			if (_columns.Count >= 2) 
			{
				bool columnMaxIndexEmpty = ColumnIsEmpty(_columns.Count - 1);
				bool columnMaxIndexMinus1Empty = ColumnIsEmpty(_columns.Count - 2);
				if (columnMaxIndexEmpty && columnMaxIndexMinus1Empty) 
				{
					_columns.RemoveAt(_columns.Count - 1);
					removedColumn = true;
				}
			}
		}
	}
	
	
	// Return whether a column is empty.  If the index is out of bounds, return true.
	public bool ColumnIsEmpty(int columnIndex) 
	{
		bool result = true;
		List<int> columnToCheckList = GetColumn(columnIndex);
		foreach (int zoombiniId in columnToCheckList) 
		{
			if (zoombiniId != EMPTY_VALUE) 
			{
				result = false;
				break;
			}
		}
		return result;
	}
	

	/// <summary>
	/// Find the first cubby slot that is available.  Return the column and row.
	/// If all the slots are full, create a new column at the right and add the new location
	/// in the first-most position within that column. 
	/// </summary>
	/// <returns>The first available location.</returns>
	public CubbyDataLocation FindFirstAvailableLocation() 
	{
		CubbyDataLocation result = null;
		for (int i = 0; i < _columns.Count; i++) 
		{
			List<int> column = _columns[i];
			for (int j = 0; j < column.Count; j++) 
			{
				int possibleZId = column[j];
				if (possibleZId == EMPTY_VALUE) 
				{
					result = new CubbyDataLocation();
					result.column = i;
					result.row = j;
					break;
				}
			}
			if (result != null) 
			{
				break;
			}
		}
		
		// When the grid is full, a column is appended on the right and its top row is used.
		if (result == null) 
		{
			AddNewColumn();
			result = new CubbyDataLocation();
			result.column = _columns.Count - 1;
			result.row = 0;
		}
		
		return result;
	}
}
