/// <summary>
/// Enemy controller that disables _usePlaneChangeVisibility before the base Init runs.
/// </summary>
public class ArmoredEnemyController : EnemyController
{

    protected override void Init()
    {

        _usePlaneChangeVisibility = false;

        base.Init();
    }


}
