// Stand-in for the engine's MeshRenderer: TEMPORARY until the ui branch (stubs/UnityEngine/Visual/) lands; delete this file then.
namespace UnityEngine
{
    public class MeshRenderer : Component { }
}
