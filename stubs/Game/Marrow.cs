// Stand-in for the game's Marrow assembly: the component at the root of each player's rig.
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
    public class RigManager : Component { }
}
