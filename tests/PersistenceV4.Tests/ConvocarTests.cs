/*
 * Checks summoning: with nothing saved, K only posts a notice; with SUM1 saved and the player 30
 * away, K moves that same vehicle within 15 of the player; once it has left the world, the menu's
 * Summon Last Saved recreates it nearby, locked and with colours 27/12, and with no spawned
 * notice.
 */
using System.Windows.Forms;
using GTA;
using Xunit;

namespace PersistenceV4.Tests
{
    public class ConvocarTests : Jogo
    {
        [Fact]
        public void KTrazOUltimoSalvoEOMenuORecriaDosDados()
        {
            Iniciar(En + "StreamDistance = 50\n");
            Tecla(Keys.K);
            Assert.Contains("[ticker] No vehicles saved yet.", Saida);
            var veiculo = SalvarNovo("SUM1");
            Pintar(veiculo, 27, 12);

            IrPara(30, 0);
            Tecla(Keys.K);
            Assert.Contains("[ticker] Vehicle SUM1 teleported!", Saida);
            Assert.True((veiculo.Position - Jogador.Position).Length() < 15f);

            // 300 is well past the StreamDistance of 50 set at the start.
            IrPara(300, 0);
            Esperar();
            Assert.Null(NoMundo("SUM1"));
            Tecla(Keys.Control | Keys.L);
            Escolher("Summon Last Saved");
            Assert.Contains("[ticker] Vehicle SUM1 summoned!", Saida);
            Esperar();
            var recriado = NoMundo("SUM1");
            Assert.True((recriado.Position - Jogador.Position).Length() < 15f);
            Assert.Equal(new[] { 27, 12 }, Cores(recriado));
            Assert.Equal(VehicleLockStatus.Locked, recriado.LockStatus);
            Assert.DoesNotContain("SUM1 spawned", Saida);
        }
    }
}
