/// <summary>
/// Base shooter with two projectile overloads, one taking raw speed and position components and one
/// taking a max height and target vector. Both return 0, and spread does nothing, until a subclass
/// overrides them.
/// </summary>
public class IShoot
{
    public IShoot()
    {
    }

    public virtual int projectile(float clockTime, float speedX, float speedY, float posX, float posY, float posZ, bool isLob)
    {
        return 0;
    }

    public virtual int projectile(float clockTime, float speed, float maxHeight, vector3 pos, vector3 target)
    {
        return 0;
    }

    public virtual void spread(float clockTime, float speed, int count, float spreadAngle, vector3 origin, vector3 target)
    {
    }
}
