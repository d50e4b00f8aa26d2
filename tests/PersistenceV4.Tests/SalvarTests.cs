/*
 * Checks saving a vehicle from the driver's seat through the L key, a controller button and a menu
 * item, and what is written to its JSON and to the character's metadata.
 */
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PersistenceV4.Tests
{
    public class SalvarTests : Jogo
    {
        [Fact]
        public void LDentroDoVeiculoSalvaETrava()
        {
            Iniciar(En);
            var veiculo = Criar("PV4CAR1");
            Pintar(veiculo, 27, 12);
            Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, veiculo, 1, true);
            Function.Call(Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR, veiculo, 10, 20, 30);
            Jogador.SetIntoVehicle(veiculo, VehicleSeat.Driver);
            Quadros();

            // L while driving saves and locks at once: the vehicle is frozen and its blip renamed.
            // Its file appears only after Esperar, and the player is still in the same car
            // afterwards.
            Tecla(Keys.L);

            Assert.Contains("[ticker] Vehicle PV4CAR1 SAVED and LOCKED!", Saida);
            Assert.Equal(VehicleLockStatus.Locked, veiculo.LockStatus);
            Assert.True(veiculo.IsPositionFrozen);
            Assert.Equal("[TRAVADO] PV4CAR1 (Franklin)", veiculo.AttachedBlip.Name);
            Assert.False(File.Exists(Arquivo("Franklin", "PV4CAR1")));
            Esperar();
            Assert.Same(veiculo, Jogador.CurrentVehicle);
            var json = Json("Franklin", "PV4CAR1");
            Assert.Equal("PV4CAR1", (string)json["Placa"]);
            Assert.Equal(new[] { 27, 12 }, new[] { (int)json["CorPrimaria"], (int)json["CorSecundaria"] });
            // Neon state is stored as four booleans by neon index, so enabling index 1 gives
            // false, true, false, false. The color is stored as separate R, G and B values.
            Assert.Equal(new[] { false, true, false, false }, json["LuzesNeon"].ToObject<bool[]>());
            Assert.Equal(new[] { 10, 20, 30 }, new[] { (int)json["CorNeonR"], (int)json["CorNeonG"], (int)json["CorNeonB"] });
            Assert.Equal((int)VehicleLockStatus.Locked, (int)json["StatusTrava"]);
            // The per-character metadata records the plate of the last vehicle saved.
            var meta = JObject.Parse(File.ReadAllText(Path.Combine(Scripts, "PersistV4", "Franklin", "_metadata.json")));
            Assert.Equal("PV4CAR1", (string)meta["UltimaPlacaSalva"]);
        }

        [Fact]
        public void BotaoDoControleEItemDoMenuTambemSalvam()
        {
            Iniciar(En);
            Jogador.SetIntoVehicle(Criar("PAD1"), VehicleSeat.Driver);
            // FrontendRight while driving saves PAD1 just as L does. The player then leaves, and
            // MENU1 is saved through the Lock / Unlock menu item instead.
            Controle(GTA.Control.FrontendRight);
            Jogador.Task.LeaveVehicle();
            Quadros();
            Jogador.SetIntoVehicle(Criar("MENU1"), VehicleSeat.Driver);
            Tecla(Keys.Control | Keys.L);
            Escolher("Lock / Unlock");

            Assert.Contains("[ticker] Vehicle PAD1 SAVED and LOCKED!", Saida);
            Assert.Contains("[ticker] Vehicle MENU1 SAVED and LOCKED!", Saida);
        }
    }
}
