using System.IO;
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
        public void ComLanguageEnAvisaEmIngles()
        {
            Iniciar("[Idioma]\nLanguage = en\n");

            Assert.Contains("[ticker] Persistence V4 loaded!", Saida);
            Assert.Contains("[ticker] L or D-Pad Right (controller) = Lock/Unlock", Saida);
            Assert.Contains("[ticker] RB + X (controller) = Menu", Saida);
        }
    }
}
