/*
 * Cycles an extended color light's hue, brightness, saturation and color temperature on a timer.
 * Execute starts a Timer that calls ChangeColor repeatedly. Each call adds the state's increment
 * to each value and passes the sum through a RotateIntValueGetter built for that value's range.
 * The state object is held by reference, so the changes appear wherever that same object is read.
 */
using Dratavo.IoT.Simulators.Hue.Models.Huelight;
using Dratavo.IoT.Simulators.Hue.Helpers;
using System.Threading;

namespace Dratavo.IoT.Simulators.Hue.Services.HueLightService
{
    public class ColorLooper
    {
        public RotateIntValueGetter CtValueGetter { get; set; }
        public RotateIntValueGetter BriValueGetter { get; set; }
        public RotateIntValueGetter SatValueGetter { get; set; }
        public RotateIntValueGetter HueValueGetter { get; set; }

        private readonly ExtendedColorLightState extendedColorLightState;

        public ColorLooper(ExtendedColorLightState extendedColorLightState)
        {
            HueValueGetter = new(0, 65535);
            BriValueGetter = new(1, 254);
            SatValueGetter = new(0, 254);
            CtValueGetter = new(153, 500);
            this.extendedColorLightState = extendedColorLightState;
        }

        public Timer Execute()
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false); 

            // Transitiontime is both the delay before the first tick and the interval between
            // ticks. The caller must keep the returned Timer and dispose it to stop the loop.
            return new Timer(new TimerCallback(ChangeColor), autoEvent, extendedColorLightState.Transitiontime, extendedColorLightState.Transitiontime);
        }

        public void ChangeColor(object stateInfo)
        {
            var autoEvent = (AutoResetEvent)stateInfo;

            // Each tick runs on a thread pool thread. Example: Hue 65000 with HueInc 1000 gives
            // 66000, which HueValueGetter then converts for its 0 to 65535 range.
            extendedColorLightState.Hue = HueValueGetter.ConvertValue(extendedColorLightState.Hue + extendedColorLightState.HueInc);
            extendedColorLightState.Bri = BriValueGetter.ConvertValue(extendedColorLightState.Bri + extendedColorLightState.BriInc);
            extendedColorLightState.Sat = SatValueGetter.ConvertValue(extendedColorLightState.Sat + extendedColorLightState.SatInc);
            extendedColorLightState.Ct = CtValueGetter.ConvertValue(extendedColorLightState.Ct + extendedColorLightState.CtInc);
        }
    }
}
