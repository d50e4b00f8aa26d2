/*
 * Checks how saved vehicles behave in the world over time: leaving and returning by distance,
 * autosave on a timer, respawn after outside deletion, and the write on script abort. Settings are
 * appended to the English ini text given to Iniciar. Esperar is called before reading state that
 * the script updates on its own.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

namespace PersistenceV4.Tests
{
    public class MundoTests : Jogo
    {
        [Fact]
        public void LongeDemaisSaiDoMundoEPertoVoltaComOEstado()
        {
            // With StreamDistance 50, standing 100 units away removes STR1 from the world. Coming
            // back to 30 units brings it back at its parked position, with its colors and lock,
            // announced as spawned and never as removed.
            Iniciar(En + "StreamDistance = 50\n");
            var veiculo = SalvarNovo("STR1");
            Pintar(veiculo, 88, 89);

            var estacionado = veiculo.Position;

            IrPara(100, 0);
            Esperar();
            Assert.Null(NoMundo("STR1"));
            IrPara(30, 0);
            Esperar();

            Assert.Contains("[ticker] Vehicle STR1 spawned!", Saida);
            Assert.DoesNotContain("removed", Saida);
            Assert.Equal(estacionado, NoMundo("STR1").Position);
            Assert.Equal(new[] { 88, 89 }, Cores(NoMundo("STR1")));
            Assert.Equal(VehicleLockStatus.Locked, NoMundo("STR1").LockStatus);

            // Back at the vehicle, L unlocks it so the player can drive. A driven vehicle must
            // stay in the world even when moved to 100, past the stream distance.
            IrPara(0, 0);
            Tecla(Keys.L);
            var dirigido = NoMundo("STR1");
            Jogador.SetIntoVehicle(dirigido, VehicleSeat.Driver);
            dirigido.Position = new Vector3(100, 0, 0);
            Esperar();
            Assert.True(dirigido.Exists());
        }

        [Fact]
        public void SalvamentoAutomaticoGravaOEstadoSemTecla()
        {
            // An autosave interval of one second plus a 1100 ms sleep lets the timer elapse, so
            // the repaint to 44 reaches the file without any key press.
            Iniciar(En + "AutosaveIntervalSeconds = 1\n");
            var veiculo = SalvarNovo("AUTO1");
            Pintar(veiculo, 44, 45);

            Thread.Sleep(1100);
            Esperar();

            Assert.Equal(44, (int)Json("Franklin", "AUTO1")["CorPrimaria"]);
        }

        [Fact]
        public void VeiculoRemovidoPeloJogoVoltaComOEstadoSalvo()
        {
            Iniciar(En);
            var veiculo = Criar("GONE1");
            Pintar(veiculo, 61, 62);
            Salvar(veiculo);

            // The saved vehicle is deleted from outside the script. After Esperar a new vehicle
            // with the plate is present, carrying the saved colors, the lock and the locked blip
            // name.
            veiculo.Delete();
            Esperar();

            var novo = NoMundo("GONE1");
            Assert.Equal(new[] { 61, 62 }, Cores(novo));
            Assert.Equal(VehicleLockStatus.Locked, novo.LockStatus);
            Assert.Equal("[TRAVADO] GONE1", novo.AttachedBlip.Name);
        }

        [Fact]
        public void AoDescarregarGravaTodosOsRastreados()
        {
            Iniciar(En);
            var doFranklin = SalvarNovo("END1");
            // Switching to player_two makes Trevor the active character, so END2 is saved under
            // Trevor while END1 stays with Franklin.
            Game.Player.ChangeModel(new Model("player_two"));
            Quadros();
            Esperar();
            var doTrevor = Criar("END2");
            Salvar(doTrevor);
            Pintar(doFranklin, 70, 71);
            Pintar(doTrevor, 72, 73);

            // Aborting the script writes the tracked vehicles of both characters. The unsaved
            // repaints 70 and 72 reach each owner's file, and Trevor gets his own metadata file.
            Script.Abort();

            Assert.Equal(70, (int)Json("Franklin", "END1")["CorPrimaria"]);
            Assert.Equal(72, (int)Json("Trevor", "END2")["CorPrimaria"]);
            Assert.True(File.Exists(Path.Combine(Scripts, "PersistV4", "Trevor", "_metadata.json")));
        }
    }
}
