/// <summary>
/// Holds one session's identifiers. The three ids can be set only by the constructor or subclasses,
/// while ExpirationTime stays publicly settable.
/// </summary>
public class Session 
{
	public Session (string SessionID, string AccountID, string ApplicationID, string ExpirationTime = null)
	{
		this.SessionID = SessionID;
		this.AccountID = AccountID;
		this.ApplicationID = ApplicationID;
		this.ExpirationTime = ExpirationTime;
	}
	public string AccountID{ get; protected set;}
	public string ApplicationID{ get; protected set; }
	public string SessionID{ get; protected set; }
	public string ExpirationTime { get; set; }
}
