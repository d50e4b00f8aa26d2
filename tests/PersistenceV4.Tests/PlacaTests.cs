/*
 * Checks the plate rules applied when a vehicle is saved, and the vehicle limit set by
 * MaxVehicles.
 */
using System.IO;
using GTA;
using Xunit;

namespace PersistenceV4.Tests
{
    public class PlacaTests : Jogo
    {
        [Fact]
        public void PlacaInvalidaOuDeOutroSalvoVivoGanhaUmaNova()
        {
            Iniciar(En);

            // Both MENYOO and an empty plate are replaced with an eight-character uppercase
            // alphanumeric plate. That plate is also the file key and the stored Placa.
            foreach (string placa in new[] { "MENYOO", "" })
            {
                var veiculo = SalvarNovo(placa);
                Assert.Matches("^[A-Z0-9]{8}$", veiculo.Mods.LicensePlate);
                Assert.Equal(veiculo.Mods.LicensePlate, (string)Json("Franklin", veiculo.Mods.LicensePlate)["Placa"]);
            }
            var primeiro = SalvarNovo("DUP1");
            // A second vehicle saved with the plate of one that is already saved and present gets
            // a new plate, while the first keeps DUP1.
            var segundo = SalvarNovo("DUP1");
            Assert.Equal("DUP1", primeiro.Mods.LicensePlate);
            Assert.Matches("^[A-Z0-9]{8}$", segundo.Mods.LicensePlate);
            Assert.True(File.Exists(Arquivo("Franklin", segundo.Mods.LicensePlate)));
        }

        [Fact]
        public void LimiteAtingidoNaoSalvaNada()
        {
            Iniciar(En + "MaxVehicles = 1\n");
            SalvarNovo("LIM1");

            // With MaxVehicles 1 the second save is refused. A ticker! warning is shown, the
            // vehicle is not locked, and no file is written.
            var segundo = SalvarNovo("LIM2");

            Assert.Contains("[ticker!] Limit of 1 vehicles reached!", Saida);
            Assert.NotEqual(VehicleLockStatus.Locked, segundo.LockStatus);
            Assert.False(File.Exists(Arquivo("Franklin", "LIM2")));
        }
    }
}
