/// <summary>
/// One profile section of an account: its name (e.g. "local.harry_profile") and its key/value
/// properties.
/// </summary>
public class Profile
{
    public Profile(string name, KeyValue[] properties)
    {
        Name = name;
        Properties = properties;
    }

    public string Name { get; set; }
    public KeyValue[] Properties { get; set; }

    public override string ToString()
    {
        return string.Format("[Profile: Name={0}, Properties={1}]", Name, Properties == null ? 0 : Properties.Length);
    }
}
