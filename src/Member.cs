/// <summary>
/// One member entry of a service reply (see ServiceManager.DecodeMembersArray).
/// </summary>
public class Member
{
    /// <summary>
    /// Holds one member entry as four strings fixed by the constructor, which takes the update time
    /// first, while ToString prints the account id and role before the two times.
    /// </summary>
    public Member(string updateTime, string creationTime, string accountID, string memberRole)
    {
        UpdateTime = updateTime;
        CreationTime = creationTime;
        AccountID = accountID;
        MemberRole = memberRole;
    }

    /// <summary>
    /// The private setters keep these values read-only outside the class once it is built.
    /// </summary>
    public string UpdateTime { get; private set; }
    public string CreationTime { get; private set; }
    public string AccountID { get; private set; }
    public string MemberRole { get; private set; }

    public override string ToString()
    {
        return string.Format("[Member: AccountID={0}, MemberRole={1}, CreationTime={2}, UpdateTime={3}]", AccountID, MemberRole, CreationTime, UpdateTime);
    }
}
