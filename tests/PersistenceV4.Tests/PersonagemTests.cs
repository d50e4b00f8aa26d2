/*
 * Checks that saved vehicles are kept per character, in separate folders under PersistV4, and that
 * switching the player model brings in that character's set. The tickers and paths show
 * player_zero as Michael, player_one as Franklin, and a model with no character as Padrao.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

namespace PersistenceV4.Tests
{
    public class PersonagemTests : Jogo
    {
        /// <summary>
        /// Lists only the vehicle_*.json file names in one character's folder, leaving
        /// _metadata.json out of the comparison.
        /// </summary>
        private static string[] Arquivos(string personagem) =>
            Directory.GetFiles(Path.Combine(Scripts, "PersistV4", personagem), "vehicle_*.json").Select(Path.GetFileName).ToArray();

        [Fact]
        public void CadaPersonagemGuardaETrazOsSeus()
        {
            Iniciar(En, "player_zero");
            SalvarNovo("MIKE1");
            // After Reiniciar the player is Franklin, since FRANK1 ends up in Franklin's folder.
            Reiniciar();
            var carro = SalvarNovo("FRANK1");

            Pintar(carro, 33, 34);
            // Switching to Michael loads his one saved vehicle. After Esperar, Franklin's unsaved
            // repaint to 33 is also in his file.
            Game.Player.ChangeModel(new Model("player_zero"));
            Quadros();
            Assert.Contains("[ticker] 1 vehicle(s) from Michael loaded from disk.", Saida);
            Esperar();
            Assert.Equal(33, (int)Json("Franklin", "FRANK1")["CorPrimaria"]);
            // K teleports a saved vehicle of the current character: MIKE1 for Michael, and FRANK1
            // after switching back to Franklin.
            Tecla(Keys.K);
            Assert.Contains("[ticker] Vehicle MIKE1 teleported!", Saida);

            Game.Player.ChangeModel(new Model("player_one"));
            Quadros();
            Tecla(Keys.K);
            Assert.Contains("[ticker] Vehicle FRANK1 teleported!", Saida);
            Assert.Equal(new[] { "vehicle_FRANK1.json" }, Arquivos("Franklin"));
            Assert.Equal(new[] { "vehicle_MIKE1.json" }, Arquivos("Michael"));
            // With MIKE1 deleted, the L press as Franklin acts on FRANK1 and unlocks it.
            NoMundo("MIKE1").Delete();
            Tecla(Keys.L);
            Assert.Contains("[ticker] Vehicle FRANK1 UNLOCKED!", Saida);

            Reiniciar("a_m_y_skater_01");
            var semNome = Criar("PAD01");
            Pintar(semNome, 7, 8);
            Salvar(semNome);
            // Restarting as the same model with no character loads PAD01 from the Padrao folder
            // with its colors 7, 8.
            Reiniciar("a_m_y_skater_01");
            Assert.Contains("[ticker] 1 vehicle(s) from Padrao loaded from disk.", Saida);
            Esperar();
            Assert.Equal(new[] { 7, 8 }, Cores(NoMundo("PAD01")));
        }
    }
}
