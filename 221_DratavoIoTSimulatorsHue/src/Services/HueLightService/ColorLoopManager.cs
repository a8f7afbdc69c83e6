using System.Collections.Generic;
using System.Threading;
using Dratavo.IoT.Simulators.Hue.Models.Huelight;

namespace Dratavo.IoT.Simulators.Hue.Services.HueLightService
{
    /// <summary>
    /// The running colour loops by light id, one store shared by every request. Each loop is the
    /// timer of a ColorLooper over the light's state.
    /// </summary>
    public class ColorLoopManager
    {
        private static readonly ColorLoopManager Instance = new ColorLoopManager();

        private readonly Dictionary<string, Timer> colorLoops = new Dictionary<string, Timer>();

        public static ColorLoopManager GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Starts a loop for the light, in place of any loop it already has.
        /// </summary>
        public void StartNewColorLoop(string id, ExtendedColorLightState extendedColorLightState)
        {
            lock (colorLoops)
            {
                StopColorLoop(id);
                colorLoops[id] = new ColorLooper(extendedColorLightState).Execute();
            }
        }

        public void StopColorLoop(string id)
        {
            lock (colorLoops)
            {
                if (colorLoops.TryGetValue(id, out var timer))
                {
                    timer.Dispose();
                    colorLoops.Remove(id);
                }
            }
        }

        /// <summary>
        /// A running loop restarts from the changed state, so a new transition time becomes its
        /// period. A light without a loop keeps none.
        /// </summary>
        public void UpdateColorLoop(string id, ExtendedColorLightState extendedColorLightState)
        {
            lock (colorLoops)
            {
                if (colorLoops.ContainsKey(id))
                {
                    StartNewColorLoop(id, extendedColorLightState);
                }
            }
        }
    }
}
