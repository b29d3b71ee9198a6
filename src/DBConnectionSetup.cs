using System;
/// <summary>
/// Class to store the info for a DataBase connection
/// </summary>
public class DBConnectionSetup
{
    /// <summary>
    /// The list of thing templates we can use.
    /// </summary>
    public enum DBSetupTemplates
    {
        Localhost,
        ContentTools,
        LiveTools,
        QA,
        Release,
        /// <summary>
        /// ConfigurationFile reads the settings at call time. Release and ConfigurationFile have no
        /// static template field.
        /// </summary>
        ConfigurationFile
    }

    /// <summary>
    /// Actual templates
    /// </summary>
    public static readonly DBConnectionSetup TemplateLocalHost = FromTemplate(DBSetupTemplates.Localhost);
    public static readonly DBConnectionSetup TemplateContentTools = FromTemplate(DBSetupTemplates.ContentTools);
    public static readonly DBConnectionSetup TemplateLiveTools = FromTemplate(DBSetupTemplates.LiveTools);
    public static readonly DBConnectionSetup TemplateQA = FromTemplate(DBSetupTemplates.QA);

    /// <summary>
    /// Server to connect to
    /// </summary>
    public string Server;

    /// <summary>
    /// The user to connect with
    /// </summary>
    public string UID;

    /// <summary>
    /// The password authorize us.
    /// </summary>
    public string Password;

    /// <summary>
    /// The database schema to check with.
    /// </summary>
    public string Database;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public DBConnectionSetup() {}

    /// <summary>
    /// Copy Constructor
    /// </summary>
    /// <param name="From">Thing to copy</param>
    public DBConnectionSetup(DBConnectionSetup From)
    {
        Server = From.Server;
        UID = From.UID;
        Password = From.Password;
        Database = From.Database;
    }

    /// <summary>
    /// Inflate a setup from a teplate
    /// </summary>
    /// <param name="Template">Template to inflate from.</param>
    /// <returns>A new setup</returns>
    public static DBConnectionSetup FromTemplate(DBSetupTemplates Template)
    {
        DBConnectionSetup Setup = new DBConnectionSetup();

        switch (Template)
        {
            case DBSetupTemplates.Localhost:
                Setup.Server = "localhost";
                Setup.UID = "YOUR_DB_USER";
                Setup.Password = "YOUR_DB_PASSWORD";
                Setup.Database = "mq_static_a";
                break;

            case DBSetupTemplates.ContentTools:
                Setup.Server = "content-db.example";
                Setup.UID = "YOUR_DB_USER";
                Setup.Password = "YOUR_DB_PASSWORD";
                Setup.Database = "django_tools";
                break;

            case DBSetupTemplates.LiveTools:
                Setup.Server = "content-db.example";
                Setup.UID = "YOUR_DB_USER";
                Setup.Password = "YOUR_DB_PASSWORD";
                Setup.Database = "mq_livetools";
                break;

            case DBSetupTemplates.QA:
                Setup.Server = "qa-db.example";
                Setup.UID = "YOUR_DB_USER";
                Setup.Password = "YOUR_DB_PASSWORD";
                Setup.Database = "mq_livetools";
                break;

            case DBSetupTemplates.Release:
                Setup.Server = "release-db.example";
                Setup.UID = "YOUR_DB_USER";
                Setup.Password = "YOUR_DB_PASSWORD";
                Setup.Database = "django_tools";
                break;

            case DBSetupTemplates.ConfigurationFile:
                // The property keys must match the configuration file exactly.
                Setup.Server = Configuration.GetProperty("mysql.datasource");
                Setup.UID = Configuration.GetProperty("mysql.username");
                Setup.Password = Configuration.GetProperty("mysql.password");
                Setup.Database = Configuration.GetProperty("mysql.database");
                break;
        }
        return Setup;
    }

    /// <summary>
    /// Gets the hashcode for this instance
    /// </summary>
    /// <returns>The hashcode</returns>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Wether the statd are the same or not.
    /// </summary>
    /// <param name="obj">Another setup to compare with.</param>
    /// <returns>If this object is the same as the one passed in.</returns>
    public override bool Equals(object obj)
    {
        // An exact type match is required, so subclasses never compare equal.
        if (obj == null || obj.GetType() != typeof(DBConnectionSetup))
            return false;

        DBConnectionSetup o = (DBConnectionSetup)obj;
        return Server == o.Server && UID == o.UID && Password == o.Password && Database == o.Database;
    }

    /// <summary>
    /// As a string
    /// </summary>
    /// <returns>String respresenetation.</returns>
    public override string ToString()
    {
        // The output includes the password.
        return string.Format("Server={0};UID={1};Password={2};Database={3}", Server, UID, Password, Database);
    }
}
