/// <summary>
/// The base for sequencer steps. ExecuteInSequencer records the owning sequencer and then runs
/// Execute. Complete reports to that sequencer at most once, because it clears the reference before
/// calling.
/// </summary>
public abstract class EventSequence_Base
{
	public string name;
	private EventSequencer _sequencer;

	public abstract void Execute();

	public virtual void ContinueExecution()
	{
		Complete();
	}

	public virtual void Tick()
	{
	}

	public void ExecuteInSequencer(EventSequencer sequencer)
	{
		_sequencer = sequencer;
		Execute();
	}

	protected void Complete()
	{
		EventSequencer sequencer = _sequencer;
		_sequencer = null;
		if (sequencer != null)
		{
			sequencer.ItemComplete(this);
		}
	}
}
