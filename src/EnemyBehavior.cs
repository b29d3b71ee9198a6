/*
 * Describes one enemy behavior by type name, property set and named resources. It converts to and
 * from a '|'-separated string whose resources are '+'-separated. From the type name, the string
 * constructor gets the property set from AiPropertiesFactory and the runtime behavior from
 * EnemyBehaviorFactory. Start and Update pass the work to the utilities held in the given process
 * data.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class EnemyBehavior
{
    protected const char RESOURCELIST_DELIMITER = '+';
    protected const char DELIMITER = '|';

    public int Idx;
    public string TypeName;
    public AiProperties Properties;
    public List<EnemyBehaviorResource> Resources = new List<EnemyBehaviorResource>();
    public AI_Behavior Behavior;

    public EnemyBehavior(int idx, string typeName, AiProperties properties, AI_Behavior behavior)
    {
        Idx = idx;
        TypeName = typeName;
        Properties = properties;
        Behavior = behavior;
    }

    public EnemyBehavior(string str)
    {
        string[] split = str.Split(DELIMITER);
        int i = 0;
        // With fewer than three parts, nothing is parsed, so TypeName and Properties are still
        // null when the behavior factory is called below.
        if (split.Length >= 3)
        {
            Idx = 0;
            TypeName = split[i++];
            Properties = (split.Length > i) ? AiPropertiesFactory.create(TypeName, split[i++]) : null;
            string resourceList = split[i++];
            // ToString ends each resource with '+', so the empty entry after the last one is
            // skipped here.
            string[] resourceEntries = resourceList.Split(RESOURCELIST_DELIMITER);
            foreach (String resourceEntry in resourceEntries)
            {
                if (resourceEntry != string.Empty)
                {
                    Resources.Add(new EnemyBehaviorResource(resourceEntry));
                }
            }
        }

        Behavior = EnemyBehaviorFactory.create(TypeName, Properties);
    }

    public override string ToString()
    {
        StringBuilder strBuilder = new StringBuilder().Append(TypeName).Append(DELIMITER);
        strBuilder.Append((Properties == null) ? string.Empty : Properties.ToString());
        strBuilder.Append(DELIMITER);
        if (Resources != null)
        {
            foreach (EnemyBehaviorResource res in Resources)
            {
                strBuilder.Append(res.ToString());
                strBuilder.Append(RESOURCELIST_DELIMITER);
            }
        }
        strBuilder.Append(DELIMITER);

        return strBuilder.ToString();
    }

    public void addResource(EnemyBehaviorResource r)
    {
        Resources.Add(r);
    }

    public System.Object getResourceByType(String typeName)
    {
        // Returns the resource of the first entry whose type name matches, or null if none does.
        EnemyBehaviorResource res = Resources.Find(r => r.getTypeName() == typeName);

        if (res != null)
        {
            return res.getResource();
        }
        return null;
    }

    public void Update(AIProcessData _aiData, float clockTime)
    {
        _aiData.Utilities.UpdateBehavior(_aiData, clockTime);
    }

    public void Start(AIProcessData _aiData, float clockTime, string[] args, AIServices services)
    {
        // Passes along the behavior built at construction, together with the arguments and
        // services.
        _aiData.Utilities.StartBehavior(_aiData, clockTime, Behavior, args, services);
    }
}
