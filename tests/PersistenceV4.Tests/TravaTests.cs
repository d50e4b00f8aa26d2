/*
 * Checks locking and unlocking an already saved vehicle from on foot with L, including the range,
 * owner and cooldown rules.
 */
using System.Windows.Forms;
using GTA;
using Xunit;

namespace PersistenceV4.Tests
{
    public class TravaTests : Jogo
    {
        [Fact]
        public void NaRuaLAlternaATravaDoSalvoPerto()
        {
            Iniciar(En);
            var veiculo = SalvarNovo("LOCK1");
            // Standing near a saved, locked vehicle shows a help hint that names both the L key
            // and the D-Pad.
            Assert.Contains("[help] Press ~b~L~s~ (keyboard) or ~b~D-Pad~s~ (controller) to Unlock the vehicle ~b~LOCK1~s~", Saida);

            // L on foot toggles the nearby saved vehicle. Unlocking unfreezes it, and the new
            // status is in the file after Esperar; a second L locks and freezes it again.
            Tecla(Keys.L);
            Assert.Contains("[ticker] Vehicle LOCK1 UNLOCKED!", Saida);
            Assert.Equal(VehicleLockStatus.Unlocked, veiculo.LockStatus);
            Assert.False(veiculo.IsPositionFrozen);
            Esperar();
            Assert.Equal((int)VehicleLockStatus.Unlocked, (int)Json("Franklin", "LOCK1")["StatusTrava"]);

            Tecla(Keys.L);
            Assert.Contains("[ticker] Vehicle LOCK1 LOCKED!", Saida);
            Assert.True(veiculo.IsPositionFrozen);

            var posicao = Jogador.Position;
            // At 100 units the vehicle is past the 15 m range named in the message, so L finds
            // nothing to act on.
            IrPara(100, 0);
            Tecla(Keys.L);
            Assert.Contains("[ticker] No saved vehicle nearby (max 15m). Get in a vehicle to save it.", Saida);

            IrPara(posicao.X, posicao.Y);
            // As a model with no character, L on Franklin's vehicle is refused and the vehicle
            // stays locked.
            Game.Player.ChangeModel(new Model("a_m_y_skater_01"));
            Tecla(Keys.L);
            Assert.Contains("[ticker] Vehicle belongs to Franklin!", Saida);
            Assert.Equal(VehicleLockStatus.Locked, veiculo.LockStatus);
        }

        [Fact]
        public void SegundoLDentroDaRecargaPedeParaEsperar()
        {
            // With a 60-second cooldown, the L right after saving is refused with the wait time,
            // and the vehicle stays locked.
            Iniciar("Language = en\nLockCooldownSeconds = 60\n");
            var veiculo = SalvarNovo("WAIT1");

            Tecla(Keys.L);

            Assert.Contains("[ticker] Wait 60s", Saida);
            Assert.Equal(VehicleLockStatus.Locked, veiculo.LockStatus);
        }
    }
}
