/*
 * Holds a behavior resource's type and prefab name, read from or written as text joined by '-'.
 * Subclasses override getResource, which returns null here.
 */
using System;
using System.Text;

public class EnemyBehaviorResource
{
    protected const char DELIMITER = '-';

    public EnemyBehaviorResource( string typeName, string prefabName )
    {
        _typeName = typeName;

        _prefabName = prefabName;
    }

    public EnemyBehaviorResource( string str )
    {
        // Only the first two parts are kept: "PROJ-Bolt" gives type "PROJ" and prefab "Bolt".
        string[] parts = str.Split( EnemyBehaviorResource.DELIMITER );

        int i = 0;

        _typeName = parts[i++];

        _prefabName = parts[i++];
    }

    public string getTypeName()
    {
        return _typeName;
    }

    public string getPrefabName()
    {
        return _prefabName;
    }
    
    public override string ToString()
    {        
        // Writes a trailing '-'. The constructor ignores the resulting empty third part, so the
        // output parses back.
        return new StringBuilder().Append( _typeName ).Append( DELIMITER ).Append( _prefabName ).Append( DELIMITER ).ToString();
    }

    public virtual object getResource()
    {
        return null;
    }

    private string _typeName;

    private string _prefabName;
}
