/*
 * Checks that a vehicle recreated from its save file matches the one that was saved. Estado reads
 * a fixed list of natives and properties into one string, so two vehicles give equal strings only
 * when every value read matches. The test sets each value away from its default, saves with L,
 * takes the fingerprint, then after Shift+PageUp and waiting expects a different FIEL1 object with
 * the same fingerprint.
 */
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using Xunit;

namespace PersistenceV4.Tests
{
    public class FidelidadeTests : Jogo
    {
        private static string Estado(Vehicle v)
        {
            // Makes n output arguments, passes them after the inputs and prints the native's name
            // with the results, e.g. GET_VEHICLE_EXTRA_COLOURS=5,7 for the extra colours set
            // below.
            string Saidas(Hash hash, int n, params InputArgument[] antes)
            {
                var saidas = Enumerable.Range(0, n).Select(_ => new OutputArgument()).ToArray();
                Function.Call(hash, antes.Concat(saidas).ToArray());
                return hash + "=" + string.Join(",", saidas.Select(o => o.GetResult<int>())) + " ";
            }
            // Extras are read for ids 1 to 14 and neons for sides 0 to 3, always in the same
            // order, so the strings line up part for part.
            return Saidas(Hash.GET_VEHICLE_MOD_COLOR_1, 3, v) + Saidas(Hash.GET_VEHICLE_MOD_COLOR_2, 2, v)
                + Saidas(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, 3, v) + Saidas(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, 3, v)
                + Saidas(Hash.GET_VEHICLE_EXTRA_COLOURS, 2, v) + Saidas(Hash.GET_VEHICLE_EXTRA_COLOUR_5, 1, v)
                + Saidas(Hash.GET_VEHICLE_EXTRA_COLOUR_6, 1, v) + Saidas(Hash.GET_VEHICLE_NEON_LIGHTS_COLOUR, 3, v)
                + Saidas(Hash.GET_VEHICLE_TYRE_SMOKE_COLOR, 3, v)
                + string.Join(",", Enumerable.Range(1, 14).Select(e => Function.Call<bool>(Hash.IS_VEHICLE_EXTRA_TURNED_ON, v, e)))
                + " " + string.Join(",", Enumerable.Range(0, 4).Select(n => Function.Call<bool>(Hash.IS_VEHICLE_NEON_LIGHT_ENABLED, v, n)))
                + $" custom {Function.Call<bool>(Hash.GET_IS_VEHICLE_PRIMARY_COLOUR_CUSTOM, v)},{Function.Call<bool>(Hash.GET_IS_VEHICLE_SECONDARY_COLOUR_CUSTOM, v)}"
                + $" smoke {Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, v, 20)} xenon {Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, v, 22)},{Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX, v)}"
                + $" plate {v.Mods.LicensePlate},{Function.Call<int>(Hash.GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, v)}"
                + $" tint {(int)v.Mods.WindowTint} livery {v.Mods.Livery} {v.LockStatus}"
                + $" mods {Function.Call<int>(Hash.GET_VEHICLE_MOD, v, 11)},{Function.Call<int>(Hash.GET_VEHICLE_MOD, v, 23)},{Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, v, 23)} wheels {(int)v.Mods.WheelType}";
        }

        [Fact]
        public void VeiculoTrazidoDoArquivoTemOEstadoSalvo()
        {
            Iniciar(En);
            var veiculo = Criar("FIEL1");
            // The game applies SET_VEHICLE_MOD only once a mod kit is set, so this comes before
            // the mods.
            veiculo.Mods.InstallModKit();
            Function.Call(Hash.SET_VEHICLE_MOD_COLOR_1, veiculo, 3, 12, 5);
            Function.Call(Hash.SET_VEHICLE_MOD_COLOR_2, veiculo, 4, 34);
            Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, veiculo, 1, 2, 3);
            Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, veiculo, 4, 5, 6);
            Function.Call(Hash.SET_VEHICLE_EXTRA_COLOURS, veiculo, 5, 7);
            Function.Call(Hash.SET_VEHICLE_EXTRA_COLOUR_5, veiculo, 8);
            Function.Call(Hash.SET_VEHICLE_EXTRA_COLOUR_6, veiculo, 9);
            // The last argument is the native's disable flag, so 0 turns extra 3 on.
            Function.Call(Hash.SET_VEHICLE_EXTRA, veiculo, 3, 0);
            Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, veiculo, 0, true);
            Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, veiculo, 2, true);
            Function.Call(Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR, veiculo, 10, 20, 30);
            Function.Call(Hash.TOGGLE_VEHICLE_MOD, veiculo, 20, true);
            Function.Call(Hash.SET_VEHICLE_TYRE_SMOKE_COLOR, veiculo, 40, 50, 60);
            Function.Call(Hash.TOGGLE_VEHICLE_MOD, veiculo, 22, true);
            Function.Call(Hash.SET_VEHICLE_XENON_LIGHT_COLOR_INDEX, veiculo, 4);
            Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, veiculo, 2);
            veiculo.Mods.WindowTint = (VehicleWindowTint)3;
            veiculo.Mods.Livery = 1;
            Function.Call(Hash.SET_VEHICLE_MOD, veiculo, 11, 2, false);
            // The wheel type must come before mod 23: a new type removes mods 23 and 24, so the
            // reverse order would leave 23 at its default and fail the check for mods 2,5,True
            // wheels 7.
            veiculo.Mods.WheelType = (VehicleWheelType)7;
            Function.Call(Hash.SET_VEHICLE_MOD, veiculo, 23, 5, true);
            Salvar(veiculo);
            string salvo = Estado(veiculo);

            Tecla(Keys.Shift | Keys.PageUp);
            Esperar();

            var trazido = NoMundo("FIEL1");
            // NoMundo uses SingleOrDefault, so a second FIEL1 left beside the new one would throw
            // here.
            Assert.NotSame(veiculo, trazido);
            // Proves the fingerprint holds the values set above, not defaults that would match
            // anyway.
            Assert.Contains(" mods 2,5,True wheels 7", salvo);
            Assert.Equal(salvo, Estado(trazido));
        }
    }
}
