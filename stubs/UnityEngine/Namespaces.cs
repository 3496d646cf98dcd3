// Stand-in for the Unity engine: two namespaces that scripts import without using any member.
// C# needs a type in a namespace for its using directive to compile, so each holds one, empty.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object { }
}

namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component { }
}
