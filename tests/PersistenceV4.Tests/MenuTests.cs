/*
 * Drives the in-game menu through keyboard and controller input and checks the menu and ticker
 * text collected in Saida. Each test starts the game with Iniciar, stages saved vehicles, opens
 * the menu with Ctrl+L and picks items by their visible label with Escolher. The assertions
 * therefore depend on the exact English or Portuguese strings the menu emits.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA;
using Xunit;

namespace PersistenceV4.Tests
{
    public class MenuTests : Jogo
    {
        /// <summary>
        /// Counts the "[menu]" markers in the output. Saida keeps growing during a test, so the
        /// count is cumulative: it went 1, 2, 2, 3 across the opening and closing steps.
        /// </summary>
        private int Desenhos => Regex.Matches(Saida, @"\[menu\]").Count;

        [Fact]
        public void AbreEFechaEListaOsSalvosParaConvocar()
        {
            Iniciar(En);
            SalvarNovo("LIST1");
            IrPara(300, 0);
            Esperar();
            SalvarNovo("LIST2");

            // The first Ctrl+L draws the menu (1), cancel closes it, and Ctrl+L reopens it (2).
            // The third Ctrl+L followed by a down press draws nothing new, so the count stays at
            // 2.
            Tecla(Keys.Control | Keys.L);
            Assert.Equal(1, Desenhos);
            Controle(GTA.Control.FrontendCancel);
            Tecla(Keys.Control | Keys.L);
            Assert.Equal(2, Desenhos);
            Tecla(Keys.Control | Keys.L);
            Controle(GTA.Control.FrontendDown);
            Assert.Equal(2, Desenhos);
            // Pressing RB and X together, then advancing frames, is the controller path to the
            // menu and brings the count to 3.
            Controle(GTA.Control.FrontendRb, GTA.Control.FrontendX);
            Quadros();
            Assert.Equal(3, Desenhos);

            Escolher("Saved Vehicles");
            // LIST1 was saved before the player moved 300 units away, and LIST2 was saved at the
            // new spot. They get different labels and actions: summon for the one only on disk,
            // teleport for the one in the world.
            Assert.Contains("LIST1 - [SAVED] - Summon", Saida);
            Assert.Contains("LIST2 - [IN WORLD] - Teleport to you", Saida);
            Escolher("LIST1");
            Assert.Contains("[ticker] Vehicle LIST1 summoned!", Saida);
            Assert.NotNull(NoMundo("LIST1"));
        }

        [Fact]
        public void RemoveInformaERecarregaDoDisco()
        {
            Iniciar(En);
            var removido = SalvarNovo("REM1");
            var blip = removido.AttachedBlip;
            var mantido = SalvarNovo("KEEP1");
            Tecla(Keys.Control | Keys.L);

            Escolher("Status");
            // Both freshly saved vehicles count as saved, present and locked, so the status reads
            // 2, 2, 2 and 0.
            Assert.Contains("[ticker] Character: Franklin | Saved: 2 | Active in world: 2 | Locked: 2 | Unlocked: 0", Saida);

            Escolher("Remove Vehicle");
            Escolher("REM1");
            Assert.Contains("[ticker] Vehicle REM1 removed.", Saida);
            Assert.False(removido.Exists());
            Assert.False(blip.Exists());
            Esperar();
            // The file is checked only after Esperar, because the deletion from disk is seen only
            // after that wait.
            Assert.False(File.Exists(Arquivo("Franklin", "REM1")));

            // KEEP1 is repainted but not saved. Reloading then replaces the live vehicle with a
            // new one built from the file, which still has colors 0, 0 rather than 50, 51.
            Pintar(mantido, 50, 51);
            Controle(GTA.Control.FrontendCancel);
            Escolher("Reload From Disk");
            Esperar();
            Assert.Contains("[ticker] 1 vehicle(s) from Franklin loaded from disk.", Saida);
            Assert.False(mantido.Exists());
            Assert.Equal(new[] { 0, 0 }, Cores(NoMundo("KEEP1")));

            // Shift+PageUp is a keyboard shortcut for the same reload and reports it with its own
            // ticker.
            Tecla(Keys.Shift | Keys.PageUp);
            Assert.Contains("[ticker] Vehicles reloaded from disk!", Saida);
        }

        [Fact]
        public void IdiomaTrocaOsTextosEGravaNoIni()
        {
            // Started without a language line, the menu is in Portuguese, so its item is labelled
            // Idioma. Choosing it switches to English and writes "Language = en" to the ini. The
            // now-English Language item then switches back to pt.
            Iniciar();
            Tecla(Keys.Control | Keys.L);

            Escolher("Idioma");

            Assert.Contains("[ticker] Current language: English", Saida);
            Assert.Contains("    Lock / Unlock - Inside the car", Saida);
            Assert.Contains("Language = en", File.ReadAllText(Ini));
            Escolher("Language");
            Assert.Contains("[ticker] Idioma atual: Português", Saida);
            Assert.Contains("Language = pt", File.ReadAllText(Ini));
        }
    }
}
