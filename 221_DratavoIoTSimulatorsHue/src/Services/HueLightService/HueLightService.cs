/*
 * Applies light attribute and state changes, given as string dictionaries, to lights held by
 * DeviceInfo, and keeps ColorLoopManager in step for extended colour lights. Each public method
 * walks a snapshot of the keys and writes results back into the same dictionary, so it doubles as
 * the reply: accepted keys keep their request value, while rejected ones become
 * "NonModifiableParameter", "NonAvailableParameter" or "InvalidValue". State updates first convert
 * the whole dictionary into a LightStateUpdate, then send each key to a private handler that
 * checks the range and writes the light state. Extended colour handlers also pass each change to
 * the colour loop, and changes to on and effect start or stop it.
 */
using Dratavo.IoT.Simulators.Hue.Helpers;
using Dratavo.IoT.Simulators.Hue.Models;
using Dratavo.IoT.Simulators.Hue.Models.Huelight;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dratavo.IoT.Simulators.Hue.Services.HueLightService
{
    public class HueLightService
    {
        public HueLightService()
        {
            DeviceInfo = Models.DeviceInfo.GetInstance();
            ColorLoopManager = ColorLoopManager.GetInstance();
        }

        private Models.DeviceInfo DeviceInfo { get; set; }

        private ColorLoopManager ColorLoopManager { get; set; }

        /// <summary>
        /// Only name is writable; type, modelid and swversion are reported as
        /// NonModifiableParameter and any other key as NonAvailableParameter, and the device is
        /// left untouched for those keys.
        /// </summary>
        public void UpdateLightAttributes(string id, Dictionary<string, string> attributesUpdateInfoDict)
        {
            // Passed on as a DimmableLight, so both light kinds can be renamed.
            var targetDevice = DeviceInfo.GetDeviceById(id);
            // A copy of the keys lets the loop overwrite values in the dictionary it is iterating.
            foreach (var key in new List<string>(attributesUpdateInfoDict.Keys))
            {
                switch (key)
                {
                    case "type":
                        attributesUpdateInfoDict[key] = "NonModifiableParameter";
                        break;
                    case "name":
                        UpdateLightName(targetDevice, key, attributesUpdateInfoDict);
                        break;
                    case "modelid":
                        attributesUpdateInfoDict[key] = "NonModifiableParameter";
                        break;
                    case "swversion":
                        attributesUpdateInfoDict[key] = "NonModifiableParameter";
                        break;
                    default:
                        attributesUpdateInfoDict[key] = "NonAvailableParameter";
                        break;
                }
            }
        }

        /// <summary>
        /// Handles on, bri, bri_inc and alert for a dimmable light; every other key, colour keys
        /// included, is marked NonAvailableParameter.
        /// </summary>
        public void UpdateDimmableLightState(string id, Dictionary<string, string> updateDictionary)
        {
            // An extended colour light also passes here, but only the dimmable keys are handled
            // for it.
            var targetLightState = DeviceInfo.GetDeviceById(id).State;
            // Parsed once up front, so every handler reads typed values from the same snapshot,
            // with bri and bri_inc already reconciled.
            var lightStateUpdateInfo = RetrieveLightStateUpdateInfo(updateDictionary);
            foreach (var key in new List<string>(updateDictionary.Keys))
            {
                switch (key)
                {
                    case "on":
                        // On has no range check; the parsed boolean is written as it is.
                        UpdateLightOnStatus(id, targetLightState, lightStateUpdateInfo.On);
                        break;
                    case "bri":
                        UpdateLightBrightness(id, targetLightState, lightStateUpdateInfo.Bri, updateDictionary, key);
                        break;
                    case "bri_inc":
                        UpdateLightBrightnessIncreaseStep(id, targetLightState, lightStateUpdateInfo.BriInc, updateDictionary, key);
                        break;
                    case "alert":
                        UpdateLightAlertStatus(id, targetLightState, lightStateUpdateInfo.Alert, updateDictionary, key);
                        break;
                    default:
                        updateDictionary[key] = "NonAvailableParameter";
                        break;
                }
            }
        }

        /// <summary>
        /// Same dispatch as the dimmable version, plus hue, sat, ct, their steps, effect and
        /// transitiontime.
        /// </summary>
        public void UpdateExtendedColorLightState(string id, Dictionary<string, string> updateDictionary)
        {
            // The casts throw InvalidCastException if the device or its state is not of the
            // extended colour type.
            var targetLightState = (ExtendedColorLightState)((ExtendedColorLight)DeviceInfo.GetDeviceById(id)).State;
            var lightStateUpdateInfo = RetrieveLightStateUpdateInfo(updateDictionary);
            foreach (var key in new List<string>(updateDictionary.Keys))
            {
                switch (key)
                {
                    case "on":
                        UpdateExtendedColorLightOnStatus(id, targetLightState, lightStateUpdateInfo.On);
                        break;
                    case "bri":
                        UpdateExtendedColorLightBrightness(id, targetLightState, lightStateUpdateInfo.Bri, updateDictionary, key);
                        break;
                    case "bri_inc":
                        UpdateExtendedColorLightBrightnessIncreaseStep(id, targetLightState, lightStateUpdateInfo.BriInc, updateDictionary
                                    , key);
                        break;
                    case "hue":
                        UpdateExtendedColorLightHueStatus(id, targetLightState, lightStateUpdateInfo.Hue, updateDictionary, key);
                        break;
                    case "hue_inc":
                        UpdateExtendedColorLightHueIncreaseStep(id, targetLightState, lightStateUpdateInfo.HueInc, updateDictionary, key);
                        break;
                    case "sat":
                        UpdateExtendedColorLightSaturation(id, targetLightState, lightStateUpdateInfo.Sat, updateDictionary, key);
                        break;
                    case "sat_inc":
                        UpdateExtendedColorLightSaturationIncreaseStep(id, targetLightState, lightStateUpdateInfo.SatInc, updateDictionary, key);
                        break;
                    case "ct":
                        UpdateExtendedColorLightColorTemperature(id, targetLightState, lightStateUpdateInfo.Ct, updateDictionary, key);
                        break;
                    case "ct_inc":
                        UpdateExtendedColorLightColorTemperatureIncreaseStep(id, targetLightState, lightStateUpdateInfo.CtInc, updateDictionary, key);
                        break;
                    case "alert":
                        // Alert shares the dimmable handler, which accepts this state because
                        // ExtendedColorLightState derives from DimmableLightState.
                        UpdateLightAlertStatus(id, targetLightState, lightStateUpdateInfo.Alert, updateDictionary, key);
                        break;
                    case "effect":
                        UpdateExtendedColorLightEffectStatus(id, targetLightState, lightStateUpdateInfo.Effect, updateDictionary, key);
                        break;
                    case "transitiontime":
                        // Transition time is applied without any range check or error marking.
                        UpdateExtendedColorLightTransitiontime(id, targetLightState, lightStateUpdateInfo.Transitiontime);
                        break;
                    default:
                        updateDictionary[key] = "NonAvailableParameter";
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the string dictionary to a typed LightStateUpdate by serializing it to JSON and
        /// letting Json.NET read it back, which turns numeric and boolean strings into int and bool
        /// properties; keys the request lacks leave false, 0 or null.
        /// </summary>
        private LightStateUpdate RetrieveLightStateUpdateInfo(Dictionary<string, string> updateDictionary)
        {
            var lightStateUpdateInfo = JsonConvert.DeserializeObject<LightStateUpdate>(JsonConvert.SerializeObject(updateDictionary));
            // When a request carries both an absolute value and its step, the step is zeroed so
            // the absolute value wins in any key order: bri 100 with bri_inc 20 sets Bri to 100,
            // and the step handler then adds 0.
            if (updateDictionary.ContainsKey("bri") && updateDictionary.ContainsKey("bri_inc"))
            {
                lightStateUpdateInfo.BriInc = 0;
            }
            if (updateDictionary.ContainsKey("sat") && updateDictionary.ContainsKey("sat_inc"))
            {
                lightStateUpdateInfo.SatInc = 0;
            }
            if (updateDictionary.ContainsKey("hue") && updateDictionary.ContainsKey("hue_inc"))
            {
                lightStateUpdateInfo.HueInc = 0;
            }
            if (updateDictionary.ContainsKey("ct") && updateDictionary.ContainsKey("ct_inc"))
            {
                lightStateUpdateInfo.CtInc = 0;
            }
            return lightStateUpdateInfo;
        }

        #region Dimmable Light Control
        /// <summary>
        /// Only the flag changes; this handler does not touch any colour loop.
        /// </summary>
        private void UpdateLightOnStatus(string id, DimmableLightState targetLightState, bool newStatus)
        {
            targetLightState.On = newStatus;
        }

        /// <summary>
        /// Turning on with effect colorloop starts a loop, and turning off stops it; setting the
        /// same value again does neither.
        /// </summary>
        private void UpdateExtendedColorLightOnStatus(string id, ExtendedColorLightState targetLightState, bool newStatus)
        {
            bool oldStatus = targetLightState.On;
            targetLightState.On = newStatus;
            if (!oldStatus & newStatus && targetLightState.Effect == "colorloop")
            {
                ColorLoopManager.StartNewColorLoop(id, targetLightState);
            }
            if (oldStatus && !newStatus)
            {
                ColorLoopManager.StopColorLoop(id);
            }
        }

        private void UpdateLightBrightness(string id, DimmableLightState targetLightState, int newBrightness, Dictionary<string, string> updateDictionary, string key)
        {
            // Accepts 1 to 254; 0 and 255 are rejected with InvalidValue and the brightness is
            // kept.
            if (newBrightness >= 1 && newBrightness < 255)
            {
                targetLightState.Bri = newBrightness;
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightBrightness(string id, ExtendedColorLightState targetLightState, int newBrightness, Dictionary<string, string> updateDictionary, string key)
        {
            if (newBrightness >= 1 && newBrightness < 255)
            {
                targetLightState.Bri = newBrightness;
                // Each accepted extended colour change hands the updated state to UpdateColorLoop.
                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateLightBrightnessIncreaseStep(string id, DimmableLightState targetLightState, int newBriStep, Dictionary<string, string> updateDictionary, string key)
        {
            // Steps from -254 to 254 are accepted, and the step is also stored in BriInc.
            if (newBriStep >= -254 && newBriStep <= 254)
            {
                targetLightState.BriInc = newBriStep;

                var briValueGetter = new RotateIntValueGetter(1, 254);
                // The sum wraps within 1 to 254: Bri 250 with step 10 gives 260, which becomes 6;
                // Bri 5 with step -10 gives -5, which becomes 249.
                targetLightState.Bri = briValueGetter.ConvertValue(targetLightState.Bri + targetLightState.BriInc);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        /// <summary>
        /// Same wrap as the dimmable step, followed by a colour loop update.
        /// </summary>
        private void UpdateExtendedColorLightBrightnessIncreaseStep(string id, ExtendedColorLightState targetLightState, int newBriStep, Dictionary<string, string> updateDictionary, string key)
        {
            if (newBriStep >= -254 && newBriStep <= 254)
            {
                targetLightState.BriInc = newBriStep;

                var briValueGetter = new RotateIntValueGetter(1, 254);
                targetLightState.Bri = briValueGetter.ConvertValue(targetLightState.Bri + targetLightState.BriInc);

                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightHueStatus(string id, ExtendedColorLightState targetLightState, int newHue, Dictionary<string, string> updateDictionary, string key)
        {
            if (newHue >= 0 && newHue <= 65535)
            {
                targetLightState.Hue = newHue;
                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightHueIncreaseStep(string id, ExtendedColorLightState targetLightState, int newHueStep, Dictionary<string, string> updateDictionary, string key)
        {
            if (newHueStep >= -65534 && newHueStep <= 65534)
            {
                targetLightState.HueInc = newHueStep;

                var hueValueGetter = new RotateIntValueGetter(0, 65535);
                // Wraps within 0 to 65535: Hue 65530 with step 10 gives 65540, which becomes 4.
                targetLightState.Hue = hueValueGetter.ConvertValue(targetLightState.Hue + targetLightState.HueInc);

                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightSaturation(string id, ExtendedColorLightState targetLightState, int newSat, Dictionary<string, string> updateDictionary, string key)
        {
            // Saturation accepts 0 to 254.
            if (newSat >= 0 && newSat <= 254)
            {
                targetLightState.Sat = newSat;

                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightSaturationIncreaseStep(string id, ExtendedColorLightState targetLightState, int newSatStep, Dictionary<string, string> updateDictionary, string key)
        {
            if (newSatStep >= -254 && newSatStep <= 254)
            {
                targetLightState.SatInc = newSatStep;

                var satValueGetter = new RotateIntValueGetter(0, 254);
                // The range holds 255 values, so Sat 250 with step 10 gives 260, which wraps to 5.
                targetLightState.Sat = satValueGetter.ConvertValue(targetLightState.Sat + targetLightState.SatInc);
                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightColorTemperature(string id ,ExtendedColorLightState targetLightState, int newCt, Dictionary<string, string> updateDictionary, string key)
        {
            // Colour temperature accepts 153 to 500.
            if (newCt >= 153 && newCt <= 500)
            {
                targetLightState.Ct = newCt;
                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightColorTemperatureIncreaseStep(string id, ExtendedColorLightState targetLightState, int newCtStep, Dictionary<string, string> updateDictionary, string key)
        {
            // The accepted step range is far wider than the 348-value span, and the modulo in
            // ConvertValue still folds it into range: Ct 500 with step 1000 gives 1500, which
            // becomes 456.
            if (newCtStep >= -65534 && newCtStep <= 65534)
            {
                targetLightState.CtInc = newCtStep;
                var ctValueGetter = new RotateIntValueGetter(153, 500);
                targetLightState.Ct = ctValueGetter.ConvertValue(targetLightState.Ct + targetLightState.CtInc);

                ColorLoopManager.UpdateColorLoop(id, targetLightState);
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateLightAlertStatus(string id, DimmableLightState targetLightState, string newAlert, Dictionary<string, string> updateDictionary, string key)
        {
            // Any other alert string, including a null value, is reported as InvalidValue and the
            // alert is kept.
            if (newAlert == "none" | newAlert == "select" | newAlert == "lselect")
            {
                targetLightState.Alert = newAlert;
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightEffectStatus(string id, ExtendedColorLightState targetLightState, string newEffect, Dictionary<string, string> updateDictionary, string key)
        {

            // Only none and colorloop are accepted; other values are reported as InvalidValue and
            // leave the effect unchanged.
            if (newEffect == "none" || newEffect == "colorloop")
            {
                var oldEffect = targetLightState.Effect;
                targetLightState.Effect = newEffect;

                // Switching to colorloop while the light is off only stores the effect; the loop
                // starts later, when the on handler sees the light turn on with colorloop set.
                if (oldEffect == "none" && targetLightState.Effect == "colorloop" && targetLightState.On)
                {
                    ColorLoopManager.StartNewColorLoop(id, targetLightState);
                }
                else if (oldEffect == "colorloop" && targetLightState.Effect == "none")
                {
                    // Leaving colorloop stops the loop whether or not the light is on.
                    ColorLoopManager.StopColorLoop(id);
                }
            }
            else
            {
                updateDictionary[key] = "InvalidValue";
            }
        }

        private void UpdateExtendedColorLightTransitiontime(string id, ExtendedColorLightState targetLightState, int newTransitiontime)
        {
            targetLightState.Transitiontime = newTransitiontime;
            ColorLoopManager.UpdateColorLoop(id, targetLightState);
        }
        #endregion

        #region Light Attribute Control
        /// <summary>
        /// Values of 0 to 32 characters are stored as the name; longer ones are reported as
        /// InvalidValue and the name is kept.
        /// </summary>
        private void UpdateLightName(DimmableLight light, string key, Dictionary<string, string> attributesUpdateInfoDict)
        {
            if (attributesUpdateInfoDict[key].Length >= 0 && attributesUpdateInfoDict[key].Length <= 32)
            {
                light.Name = attributesUpdateInfoDict[key];
            }
            else
            {
                attributesUpdateInfoDict[key] = "InvalidValue";
            }

        }
        #endregion
    }
}
