// The studio's tools namespace, imported by the AI state components; the helpers they use from it
// (MathUtils, vector3) live in the global namespace.
namespace mTools
{
}
