// Stand-in for the CnControls joystick asset: an on-screen stick whose position the host sets.
using UnityEngine;

namespace CnControls
{
    /// <summary>A joystick; the host sets <see cref="stick"/> (x right, y up, each -1..1).</summary>
    public class SimpleJoystick : MonoBehaviour
    {
        public Vector2 stick;
    }

    /// <summary>Reads the joystick axes.</summary>
    public static class CnInputManager
    {
        /// <summary>"Horizontal" or "Vertical" of the scene's first enabled joystick; 0 without one.</summary>
        public static float GetAxis(string axisName)
        {
            var j = System.Array.Find(Object.FindObjectsOfType<SimpleJoystick>(), s => s.enabled);
            return !j ? 0 : axisName == "Horizontal" ? j.stick.x : axisName == "Vertical" ? j.stick.y : 0;
        }
    }
}
