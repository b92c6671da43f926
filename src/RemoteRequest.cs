/*
 * Carries details of a remote requester: user, location, application, numeric user id and
 * privileges. Every value comes from the internal constructor, and only privileges can be changed
 * afterwards.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
public class RemoteRequest
{
private string m_User;

private string m_Location;

private string m_Application;

private int m_UserID;

private Privileges m_Privileges;

public string User
{
get
{
return m_User;
}
}

public string Location
{
get
{
return m_Location;
}
}

public string Application
{
get
{
return m_Application;
}
}

public int UserID
{
get
{
return m_UserID;
}
}

public Privileges Privileges
{
get
{
return m_Privileges;
}

// Only code in this assembly can change the privileges after the request is created.
internal set
{
m_Privileges = value;
}

}

internal RemoteRequest (string user, string location, string application, int userID, Privileges privileges)
{
m_User = user;
m_Location = location;
m_Application = application;
m_UserID = userID;
m_Privileges = privileges;
}
}
}
