/*
 * Wraps five optional behavior implementations behind null-checked calls, so AI code can request a
 * bomb, a suicide run, projectiles or spreads, a target scan or a collision toggle whether or not
 * an implementation was assigned. When an implementation is missing, each void call does nothing.
 */
using A2mCore;
using A2m;

/// <summary>
/// 
/// Services available to the AI (most implementing the corresponding behavior)
/// 
/// </summary>
public class AIServices
{
    public IBomber _bomber;
    public IRunnable _suicide;
    public IShoot _shoot;
    public IScan _scan;
    public ICollisions _collision;

    public void bomb(int dir)
    {
        if (_bomber != null)
            _bomber.bomb(dir);
    }

    public void suicide()
    {
        if (_suicide != null)
            _suicide.run();
    }

    public void projectile(float clockTime, float speedX, float speedY, float posX, float posY, float posZ, bool isLob)
    {
        if (_shoot != null)
            _shoot.projectile(clockTime, speedX, speedY, posX, posY, posZ, isLob);
    }

    public void projectile(float clockTime, float speed, float maxHeight, vector3 pos, vector3 target)
    {
        if (_shoot != null)
            _shoot.projectile(clockTime, speed, maxHeight, pos, target);
    }

    public void spread(float clockTime, float speed, int count, float spreadAngle, vector3 origin, vector3 target)
    {
        if (_shoot != null)
            _shoot.spread(clockTime, speed, count, spreadAngle, origin, target);
    }

    /// <summary>
    /// Without a scanner this returns null, so callers must handle a null target here as well as
    /// any null the scanner itself returns.
    /// </summary>
    public vector3 findTarget(float clockTime)
    {
        if (_scan != null)
            return _scan.findTarget(clockTime);

        return null;
    }

    public vector3 findClosestTarget(float radius)
    {
        if (_scan != null)
            return _scan.findClosestTarget(radius);

        return null;
    }

    public void setcollisions(bool enable)
    {
        if (_collision != null)
            _collision.enable(enable);
    }
}
