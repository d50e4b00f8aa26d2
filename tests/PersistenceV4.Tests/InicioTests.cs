/*
 * Checks start-up and the ini file. Without one, the defaults are written and the notices are in
 * Portuguese. Given values for language, lock key and unlock distance are obeyed. An unknown key
 * name keeps the default L with no error and without losing the other entries, and a dotted
 * decimal is read correctly under a comma culture.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PersistenceV4.Tests
{
    public class InicioTests : Jogo
    {
        [Fact]
        public void SemIniGravaOPadraoEAvisaEmPortugues()
        {
            Iniciar();

            Assert.Contains("LockKey = L", File.ReadAllText(Ini));
            Assert.Contains("[ticker] Persistence V4 carregado!", Saida);
            Assert.Contains("[ticker] L ou Seta Direita (controle) = Travar/Destravar", Saida);
            Assert.Contains("[ticker] RB + X (controle) = Menu", Saida);
        }

        [Fact]
        public void IniComIdiomaTeclaEDistanciaEObedecido()
        {
            Iniciar("Language = en\nLockKey = J\nUnlockDistance = 2\n");
            Criar("CFG1");
            // L is no longer the lock key, so the output up to here must not mention CFG1.
            Tecla(Keys.L);
            string antes = Saida;

            Tecla(Keys.J);

            Assert.Contains("[ticker] Persistence V4 loaded!", antes);
            Assert.Contains("[ticker] L or D-Pad Right (controller) = Lock/Unlock", antes);
            Assert.Contains("[ticker] RB + X (controller) = Menu", antes);
            Assert.DoesNotContain("CFG1", antes);
            Assert.Contains("[ticker] No saved vehicle nearby (max 2m). Get in a vehicle to save it.", Saida);
        }

        [Fact]
        public void TeclaDesconhecidaNoIniFicaComAPadraoSemApagarOIni()
        {
            // Nenhuma names no key, so the L pressed by Salvar must still save and lock.
            Iniciar("LockKey = Nenhuma\nMaxVehicles = 3\n");
            Salvar(Criar("INI1"));

            Assert.DoesNotContain("[Config] Erro", Saida);
            Assert.Contains("[ticker] Veículo INI1 SALVO e TRAVADO!", Saida);
            Assert.Contains("MaxVehicles = 3", File.ReadAllText(Ini));
        }

        [Fact]
        public void DistanciaComPontoValeEmLocalComVirgula()
        {
            var cultura = Thread.CurrentThread.CurrentCulture;
            // pt-BR writes decimals with a comma, so 2.5 must be parsed regardless of culture yet
            // shown as 2,5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                Iniciar("Language = en\nUnlockDistance = 2.5\n");
                Tecla(Keys.L);
                Tecla(Keys.Control | Keys.L);
                Escolher("Language");

                Assert.Contains("(max 2,5m)", Saida);
                Assert.Contains("UnlockDistance = 2.5", File.ReadAllText(Ini));
            }
            finally
            {
                // Restoring the culture keeps it from reaching later tests on this thread.
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
