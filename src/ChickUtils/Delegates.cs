// Shared delegate namespace, imported by some player states; they declare no use of it yet.
namespace ChickUtils.Delegates
{
}
