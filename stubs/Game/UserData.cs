// Stand-in for the game's UserData: one signed-in user (a save owner), known by its uid.
public class UserData
{
    private string m_uid;

    public UserData(string uid)
    {
        m_uid = uid;
    }

    public string GetUid()
    {
        return m_uid;
    }
}
