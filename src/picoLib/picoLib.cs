// Namespace of the studio's small utility library, imported by AvatarController; nothing of it is
// used there yet.
namespace picoLib
{
}
