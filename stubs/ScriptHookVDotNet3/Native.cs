// Stand-in for ScriptHookVDotNet v3's GTA.Native: the natives that PersistenceV4 calls, each acting on the
// simulated vehicle's state (a GET returns what a SET or the game left there) or on the frame's input.
using System;

namespace GTA.Native
{
    /// <summary>
    /// Members here take consecutive values starting at 0. In ScriptHookVDotNet, each member holds
    /// that native's 64-bit hash, so a number cast to Hash names a different native here.
    /// </summary>
    public enum Hash : ulong
    {
        GET_VEHICLE_COLOURS, SET_VEHICLE_COLOURS, GET_VEHICLE_MOD_COLOR_1, SET_VEHICLE_MOD_COLOR_1,
        GET_VEHICLE_MOD_COLOR_2, SET_VEHICLE_MOD_COLOR_2, GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, SET_VEHICLE_CUSTOM_PRIMARY_COLOUR,
        GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, GET_IS_VEHICLE_PRIMARY_COLOUR_CUSTOM,
        GET_IS_VEHICLE_SECONDARY_COLOUR_CUSTOM, GET_VEHICLE_EXTRA_COLOURS, SET_VEHICLE_EXTRA_COLOURS,
        GET_VEHICLE_EXTRA_COLOUR_5, SET_VEHICLE_EXTRA_COLOUR_5, GET_VEHICLE_EXTRA_COLOUR_6, SET_VEHICLE_EXTRA_COLOUR_6,
        IS_VEHICLE_EXTRA_TURNED_ON, SET_VEHICLE_EXTRA, GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX,
        GET_VEHICLE_MOD, SET_VEHICLE_MOD, GET_VEHICLE_MOD_VARIATION, IS_TOGGLE_MOD_ON, TOGGLE_VEHICLE_MOD,
        GET_VEHICLE_TYRES_CAN_BURST, SET_VEHICLE_TYRES_CAN_BURST, GET_VEHICLE_TYRE_SMOKE_COLOR, SET_VEHICLE_TYRE_SMOKE_COLOR,
        GET_VEHICLE_XENON_LIGHT_COLOR_INDEX, SET_VEHICLE_XENON_LIGHT_COLOR_INDEX, IS_VEHICLE_NEON_LIGHT_ENABLED,
        SET_VEHICLE_NEON_LIGHT_ENABLED, GET_VEHICLE_NEON_LIGHTS_COLOUR, SET_VEHICLE_NEON_LIGHTS_COLOUR,
        GET_CONVERTIBLE_ROOF_STATE, RAISE_CONVERTIBLE_ROOF, LOWER_CONVERTIBLE_ROOF, SET_VEHICLE_LIGHTS,
        IS_THIS_MODEL_A_BICYCLE, GET_PLAYER_RADIO_STATION_NAME, SET_VEH_RADIO_STATION,
        IS_DISABLED_CONTROL_JUST_PRESSED, IS_DISABLED_CONTROL_PRESSED,
    }

    public class InputArgument
    {
        internal object Value;

        internal InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
    }

    public class OutputArgument : InputArgument
    {
        public OutputArgument() : base(null) { }

        public T GetResult<T>() => (T)Convert.ChangeType(Value, typeof(T));
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Invoke(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            return result == null ? default(T) : (T)Convert.ChangeType(result, typeof(T));
        }

        private static object Invoke(Hash hash, InputArgument[] a)
        {
            Vehicle v = a.Length > 0 ? a[0].Value as Vehicle : null;
            int I(int k) => Convert.ToInt32(a[k].Value);
            bool B(int k) => Convert.ToBoolean(a[k].Value);
            void Out(int k, object value) => a[k].Value = value;
            void OutRgb(int[] rgb) { Out(1, rgb[0]); Out(2, rgb[1]); Out(3, rgb[2]); }
            int[] Rgb() => new[] { I(1), I(2), I(3) };

            switch (hash)
            {
                case Hash.GET_VEHICLE_COLOURS: Out(1, v.PrimaryColor); Out(2, v.SecondaryColor); return null;
                case Hash.SET_VEHICLE_COLOURS: v.PrimaryColor = I(1); v.SecondaryColor = I(2); return null;
                case Hash.GET_VEHICLE_MOD_COLOR_1: Out(1, v.PrimaryPaintType); Out(2, v.PrimaryColor); Out(3, v.PearlColor); return null;
                case Hash.SET_VEHICLE_MOD_COLOR_1: v.PrimaryPaintType = I(1); v.PrimaryColor = I(2); v.PearlColor = I(3); return null;
                case Hash.GET_VEHICLE_MOD_COLOR_2: Out(1, v.SecondaryPaintType); Out(2, v.SecondaryColor); return null;
                case Hash.SET_VEHICLE_MOD_COLOR_2: v.SecondaryPaintType = I(1); v.SecondaryColor = I(2); return null;
                case Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR: OutRgb(v.CustomPrimary); return null;
                case Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR: v.CustomPrimary = Rgb(); v.IsPrimaryCustom = true; return null;
                case Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR: OutRgb(v.CustomSecondary); return null;
                case Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR: v.CustomSecondary = Rgb(); v.IsSecondaryCustom = true; return null;
                case Hash.GET_IS_VEHICLE_PRIMARY_COLOUR_CUSTOM: return v.IsPrimaryCustom;
                case Hash.GET_IS_VEHICLE_SECONDARY_COLOUR_CUSTOM: return v.IsSecondaryCustom;
                case Hash.GET_VEHICLE_EXTRA_COLOURS: Out(1, v.PearlColor); Out(2, v.RimColor); return null;
                case Hash.SET_VEHICLE_EXTRA_COLOURS: v.PearlColor = I(1); v.RimColor = I(2); return null;
                case Hash.GET_VEHICLE_EXTRA_COLOUR_5: Out(1, v.Colour5); return null;
                case Hash.SET_VEHICLE_EXTRA_COLOUR_5: v.Colour5 = I(1); return null;
                case Hash.GET_VEHICLE_EXTRA_COLOUR_6: Out(1, v.Colour6); return null;
                case Hash.SET_VEHICLE_EXTRA_COLOUR_6: v.Colour6 = I(1); return null;
                case Hash.IS_VEHICLE_EXTRA_TURNED_ON: return v.Extras[I(1)];
                case Hash.SET_VEHICLE_EXTRA: v.Extras[I(1)] = I(2) == 0; return null; // third argument: disable
                case Hash.GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX: return v.PlateIndex;
                case Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX: v.PlateIndex = I(1); return null;
                case Hash.GET_VEHICLE_MOD: return v.ModIndex.TryGetValue(I(1), out int index) ? index : -1;
                case Hash.SET_VEHICLE_MOD:
                    if (!v.Mods.HasModKit) return null;
                    v.ModIndex[I(1)] = I(2);
                    if (B(3)) v.ModVariation.Add(I(1)); else v.ModVariation.Remove(I(1));
                    return null;
                case Hash.GET_VEHICLE_MOD_VARIATION: return v.ModVariation.Contains(I(1));
                case Hash.IS_TOGGLE_MOD_ON: return v.ToggleMods.Contains(I(1));
                case Hash.TOGGLE_VEHICLE_MOD: if (B(2)) v.ToggleMods.Add(I(1)); else v.ToggleMods.Remove(I(1)); return null;
                case Hash.GET_VEHICLE_TYRES_CAN_BURST: return v.TyresCanBurst;
                case Hash.SET_VEHICLE_TYRES_CAN_BURST: v.TyresCanBurst = B(1); return null;
                case Hash.GET_VEHICLE_TYRE_SMOKE_COLOR: OutRgb(v.TyreSmoke); return null;
                case Hash.SET_VEHICLE_TYRE_SMOKE_COLOR: v.TyreSmoke = Rgb(); return null;
                case Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX: return v.XenonColor;
                case Hash.SET_VEHICLE_XENON_LIGHT_COLOR_INDEX: v.XenonColor = I(1); return null;
                case Hash.IS_VEHICLE_NEON_LIGHT_ENABLED: return v.Neons[I(1)];
                case Hash.SET_VEHICLE_NEON_LIGHT_ENABLED: v.Neons[I(1)] = B(2); return null;
                case Hash.GET_VEHICLE_NEON_LIGHTS_COLOUR: OutRgb(v.NeonColor); return null;
                case Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR: v.NeonColor = Rgb(); return null;
                case Hash.GET_CONVERTIBLE_ROOF_STATE: return v.RoofState;
                // In this stub the roof reaches its end state at once, and the second argument is
                // ignored. In the game, unless that argument asks for an instant change, the roof
                // passes through a moving state before it gets there.
                case Hash.RAISE_CONVERTIBLE_ROOF: v.RoofState = 0; return null;
                case Hash.LOWER_CONVERTIBLE_ROOF: v.RoofState = 2; return null;
                case Hash.SET_VEHICLE_LIGHTS: v.Lights = I(1); return null;
                case Hash.IS_THIS_MODEL_A_BICYCLE: return new Model(I(0)).IsBicycle;
                case Hash.GET_PLAYER_RADIO_STATION_NAME: return Game.Player.Character.CurrentVehicle?.RadioStation;
                case Hash.SET_VEH_RADIO_STATION: v.RadioStation = (string)a[1].Value; return null;
                // Pressed and just-pressed give the same answer here: true for any control in this
                // frame's set. That set is emptied after every frame. In the game, just-pressed is
                // true only on the first frame a held control goes down. A group other than 2
                // always reads as not pressed.
                case Hash.IS_DISABLED_CONTROL_JUST_PRESSED:
                case Hash.IS_DISABLED_CONTROL_PRESSED:
                    return I(0) == 2 && Game.ControlsThisFrame.Contains((Control)I(1));
                // Any native not listed above throws here, whereas the game runs every native.
                default: throw new NotSupportedException(hash.ToString());
            }
        }
    }
}
