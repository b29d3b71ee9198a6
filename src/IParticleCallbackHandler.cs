/// <summary>
/// Takes an effect name and a play flag and returns a bool from HandleParticleCallback.
/// </summary>
public interface IParticleCallbackHandler
{
    bool HandleParticleCallback(string fxName, bool play);
}
