/// <summary>
/// Turns a behavior type name and its ';'-delimited property string into the matching property set
/// by calling that set's string constructor. The name must match a case label exactly, including
/// letter case. Any other name, including null, returns null, so callers such as EnemyBehavior must
/// accept a null result. Parse errors thrown by the chosen constructor reach the caller.
/// </summary>
public class AiPropertiesFactory
{
    
    // This function create a new AiProperties from its type and the string of properties
    static public AiProperties create(string type, string str)
    {
        switch (type)
        {
            case "Acting":
                return new ActingProperties(str);
            case "Aggro":
                return new AggroProperties(str);
            case "LookAround":
                return new LookAroundProperties(str);
            case "Patrol":
                return new PatrolProperties(str);
            case "ComeBack":
                return new ComeBackProperties(str);
            case "Shooting":
                return new ShootingProperties(str);
            case "Projectile":
                return new ProjectileProperties(str);
            case "Bomber":
                return new BomberProperties(str);
            case "Grenadier":
                return new GrenadierProperties(str);
            case "Stomper":
                return new StomperProperties(str);
            case "Stinger":
                return new StingerProperties(str);
            case "Spike":
                return new SpikeProperties(str);
            default:
                return null;
        }
    }
}
