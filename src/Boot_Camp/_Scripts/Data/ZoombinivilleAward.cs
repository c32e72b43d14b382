using System;

public class ZoombinivilleAward {
    public int for_path;
    public int for_level;
    public string on_date;
    public Boolean has_been_seen;

    public ZoombinivilleAward() { }

    /// <summary>
    /// Serialize to a string for storage
    /// </summary>
    public override string ToString() {
        string seenStr = has_been_seen ? "1" : "0";
        // Stored as pipe-separated fields, e.g. path 2, level 1, unseen gives "2|1|<on_date>|0".
        // on_date must not contain '|' or FromString will misread the fields.
        return String.Format("{0}|{1}|{2}|{3}", for_path, for_level, on_date, seenStr);
    }

    /// <summary>
    /// Deserialize from a stored string
    /// </summary>
    public void FromString(string input) {
        string[] split = input.Split('|');
        for_path = int.Parse(split[0]);
        for_level = int.Parse(split[1]);
        on_date = split[2];
        // Only "1" means seen. Fewer than four fields makes the indexing throw.
        has_been_seen = (split[3] == "1") ? true : false;
    }
}
