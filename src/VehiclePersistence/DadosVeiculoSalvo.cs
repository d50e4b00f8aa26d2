/*
 * Takes a snapshot of a live vehicle's paint, mods, extras, neon and state, storing it in plain
 * properties, and later builds a vehicle again from that snapshot. Capturar reads everything
 * through native calls and helper capture methods. Spawnar loads the model, creates a persistent
 * vehicle and passes it to Aplicar, which writes the same fields back in a fixed order. Both paths
 * first decide whether a mod kit is usable, installing one unless the model is a bicycle. That
 * flag controls the reads and writes of mod paint and mod indices. The public methods catch their
 * own exceptions and post them with Notificacao.PostarTicker instead of throwing.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;

namespace VehiclePersistence
{
    /// <summary>
    /// Holds one saved vehicle. Property initializers are the values Aplicar writes for any field
    /// that was never captured.
    /// </summary>
    public class DadosVeiculoSalvo
    {
        // Identificacao
        public string Modelo { get; set; }
        /// <summary>
        /// Assigned from Vehicle.Position in Capturar and passed to Vehicle.Create in Spawnar, so
        /// the type has to convert both to and from Vector3.
        /// </summary>
        public Vector3Serializavel Posicao { get; set; }
        public float Direcao { get; set; }
        /// <summary>
        /// Filled by ObterPlaca, which returns "UNKNOWN" when the plate text stays empty. Aplicar
        /// writes this text back exactly as stored.
        /// </summary>
        public string Placa { get; set; }
        /// <summary>
        /// Tipo de placa (indice do estilo visual da placa).
        /// </summary>
        public int TipoPlaca { get; set; }

        // Cores primarias e secundarias (pintura base)
        public int CorPrimaria { get; set; }
        public int CorSecundaria { get; set; }
        /// <summary>
        /// Filled from GET_VEHICLE_MOD_COLOR_1 only when a mod kit is usable. Aplicar restores mod
        /// paint only for types 1 to 10, so a 0 here leaves the basic colours from
        /// SET_VEHICLE_COLOURS in effect.
        /// </summary>
        public int TipoPinturaPrimaria { get; set; }
        public int TipoPinturaSecundaria { get; set; }

        // Cores personalizadas (RGB)
        public bool CorPrimariaPersonalizada { get; set; }
        /// <summary>
        /// The RGB channels are always captured, but Aplicar writes them only when
        /// CorPrimariaPersonalizada is true. The secondary set below follows the same rule.
        /// </summary>
        public int PersonalizadoPrimarioR { get; set; }
        public int PersonalizadoPrimarioG { get; set; }
        public int PersonalizadoPrimarioB { get; set; }
        public bool CorSecundariaPersonalizada { get; set; }
        public int PersonalizadoSecundarioR { get; set; }
        public int PersonalizadoSecundarioG { get; set; }
        public int PersonalizadoSecundarioB { get; set; }

        // Cores auxiliares (indice tabela de cor GTA)
        public int CorPerolada { get; set; }
        /// <summary>
        /// Comes from GET_VEHICLE_EXTRA_COLOURS. Like CorAcabamento and CorPainel, Aplicar restores
        /// it unconditionally.
        /// </summary>
        public int CorAro { get; set; }
        public int CorAcabamento { get; set; }
        public int CorPainel { get; set; }

        // Aparencia
        public float NivelSujeira { get; set; }
        public int TintaVidro { get; set; }
        /// <summary>
        /// The livery index, read from and written to Mods.Livery.
        /// </summary>
        public int Pintura { get; set; }
        /// <summary>
        /// Cast to VehicleWheelType in Aplicar and set before any wheel mod is written.
        /// </summary>
        public int TipoRoda { get; set; }

        // Stance
        public bool PneusPersonalizadosDianteiros { get; set; }
        /// <summary>
        /// Read as the variation flag of mod slots 23 and 24. It is sent back only when
        /// SET_VEHICLE_MOD runs for those two keys.
        /// </summary>
        public bool PneusPersonalizadosTraseiros { get; set; }
        /// <summary>
        /// true quando os pneus nao podem estourar.
        /// </summary>
        public bool PneusBlindados { get; set; }

        // Extras: 15 slots (1-14 extras + 0 nao usado, default false)
        public bool[] Extras { get; set; } = new bool[15];

        // Modificacoes em dictionary (indice -> valor)
        public Dictionary<int, int> Modificacoes { get; set; } = new Dictionary<int, int>();

        // Toggles de mods
        public bool TemTurbo { get; set; }
        public bool TemFarolXenon { get; set; }
        /// <summary>
        /// A value of -1 means no colour index. Aplicar sets the xenon colour only when this is 0
        /// or more and xenon is on.
        /// </summary>
        public int CorXenon { get; set; } = -1;
        public bool TemFumacaPneu { get; set; }
        /// <summary>
        /// The defaults give white smoke. Aplicar always writes all three channels, even when the
        /// smoke toggle is off.
        /// </summary>
        public int FumacaPneuR { get; set; } = 255;
        public int FumacaPneuG { get; set; } = 255;
        public int FumacaPneuB { get; set; } = 255;

        // Neon
        public bool[] LuzesNeon { get; set; } = new bool[4];
        /// <summary>
        /// The neon colour defaults to 255, 0, 255 until CapturarNeon reads the real one.
        /// </summary>
        public int CorNeonR { get; set; } = 255;
        public int CorNeonG { get; set; } = 0;
        public int CorNeonB { get; set; } = 255;

        // Estado mecanico
        public float NivelCombustivel { get; set; } = 65f;
        /// <summary>
        /// "OFF" marks no station. Aplicar skips the radio step for "OFF" or an empty string.
        /// </summary>
        public string EstacaoRadio { get; set; } = "OFF";
        public float AnguloDirecao { get; set; }
        public int EstadoTetoConversivel { get; set; }
        // Valores de motor/freios/suspensao (-1 = sem mod)
        public int Motor { get; set; } = -1;
        public int Freios { get; set; } = -1;
        public int Suspensao { get; set; } = -1;

        /// <summary>
        /// With the Locked default, a snapshot that never captured a lock state spawns locked, and
        /// Aplicar then leaves it frozen in place.
        /// </summary>
        public VehicleLockStatus StatusTrava { get; set; } = VehicleLockStatus.Locked;
        /// <summary>
        /// 0 means no owner yet. Capturar fills it from the player character's model hash the first
        /// time and keeps it on later captures.
        /// </summary>
        public int HashPersonagemDono { get; set; }

        /// <summary>
        /// Leaves every property at its initializer default.
        /// </summary>
        public DadosVeiculoSalvo() { }

        public DadosVeiculoSalvo(Vehicle veiculo)
        {
            // Captures at once. Errors are posted rather than thrown, so the object can come out
            // only partly filled.
            Capturar(veiculo);
        }

        /// <summary>
        /// Reads in a fixed order. An exception at any step skips the rest, leaving later fields at
        /// their earlier values, because the catch only posts a ticker.
        /// </summary>
        public void Capturar(Vehicle veiculo)
        {
            try
            {
                // Bicicletas contam como modkit disponivel; nos demais instala o ModKit.
                bool modKitOk = Function.Call<bool>(Hash.IS_THIS_MODEL_A_BICYCLE, veiculo.Model.Hash) || GarantirModKit(veiculo);

                // Stores the model hash as a decimal string: a hash of -1234 becomes "-1234",
                // which Spawnar turns back into an int with int.Parse.
                Modelo = veiculo.Model.Hash.ToString();
                Posicao = veiculo.Position;
                Direcao = veiculo.Heading;
                // Can block the script for up to 150 ms when the plate text is not available yet.
                Placa = ObterPlaca(veiculo);
                TipoPlaca = Function.Call<int>(Hash.GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, veiculo);
                CapturarPintura(veiculo, modKitOk);

                // Extras: 14 slots (indices 1-14, 0 nao usado)
                for (int extra = 1; extra <= 14; extra++)
                {
                    // Index 0 is never written. Extras needs at least 15 entries, or this line
                    // throws and ends the capture.
                    Extras[extra] = Function.Call<bool>(Hash.IS_VEHICLE_EXTRA_TURNED_ON, veiculo, extra);
                }

                NivelSujeira = veiculo.DirtLevel;
                TintaVidro = (int)veiculo.Mods.WindowTint;
                Pintura = veiculo.Mods.Livery;
                // Runs before the toggle reads below, which set TemTurbo, TemFumacaPneu and
                // TemFarolXenon directly rather than through Modificacoes.
                CapturarModificacoes(veiculo, modKitOk);

                TipoRoda = (int)veiculo.Mods.WheelType;

                // Variacao (pneus personalizados) das rodas dianteiras (23) e traseiras (24)
                PneusPersonalizadosDianteiros = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, veiculo, 23);
                // Slot 24 is the rear wheel slot; slot 23 above is the front one.
                PneusPersonalizadosTraseiros = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, veiculo, 24);

                // Stored inverted: true means the tyres cannot burst, which the negation in
                // Aplicar undoes.
                PneusBlindados = !Function.Call<bool>(Hash.GET_VEHICLE_TYRES_CAN_BURST, veiculo);

                TemTurbo = Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, veiculo, 18);
                TemFumacaPneu = Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, veiculo, 20);
                TemFarolXenon = Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, veiculo, 22);
                CorXenon = Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX, veiculo);

                // Each OutputArgument receives one smoke channel written by the native, and
                // GetResult reads it back as an int.
                var outTyreR = new OutputArgument();
                var outTyreG = new OutputArgument();
                var outTyreB = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_TYRE_SMOKE_COLOR, veiculo, outTyreR, outTyreG, outTyreB);
                FumacaPneuR = outTyreR.GetResult<int>();
                FumacaPneuG = outTyreG.GetResult<int>();
                FumacaPneuB = outTyreB.GetResult<int>();

                CapturarNeon(veiculo);

                // Reads slots 11, 12 and 15, which CapturarModificacoes also records under the
                // same keys.
                Motor = Function.Call<int>(Hash.GET_VEHICLE_MOD, veiculo, 11);
                Freios = Function.Call<int>(Hash.GET_VEHICLE_MOD, veiculo, 12);
                Suspensao = Function.Call<int>(Hash.GET_VEHICLE_MOD, veiculo, 15);
                // Aplicar acts only on states 2 (lower the roof) and 0 (raise it). Any other
                // stored state leaves the roof as spawned.
                EstadoTetoConversivel = Function.Call<int>(Hash.GET_CONVERTIBLE_ROOF_STATE, veiculo);

                bool ehHeliOuAviao = veiculo.Model.IsHelicopter || veiculo.Model.IsPlane;
                // Helicopters and planes always store 65, the same as the property default,
                // instead of their actual fuel level.
                NivelCombustivel = ehHeliOuAviao ? 65f : veiculo.FuelLevel;
                // Takes the player's current station name; the vehicle argument plays no part in
                // this read.
                EstacaoRadio = ObterEstacaoRadioAtual();
                AnguloDirecao = veiculo.SteeringAngle;
                StatusTrava = veiculo.LockStatus;
                if (HashPersonagemDono == 0) HashPersonagemDono = Game.Player.Character.Model.Hash;
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[Capturar] Erro: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the basic colours first. When the mod kit is usable, it then replaces CorPrimaria
        /// and CorSecundaria with the mod paint colours. The empty catch means a failing native
        /// silently skips the remaining colour reads.
        /// </summary>
        private void CapturarPintura(Vehicle veiculo, bool usarModKit)
        {
            try
            {
                // Cores basicas primaria e secundaria
                var outColorPri = new OutputArgument();
                var outColorSec = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_COLOURS, veiculo, outColorPri, outColorSec);
                CorPrimaria = outColorPri.GetResult<int>();
                CorSecundaria = outColorSec.GetResult<int>();

                // Example: with a mod kit, CorPrimaria ends as the colour from
                // GET_VEHICLE_MOD_COLOR_1, and the value read from GET_VEHICLE_COLOURS just above
                // is thrown away.
                if (usarModKit)
                {
                    // Pintura de mod primaria (tipo, cor, perolada)
                    var outTypePri = new OutputArgument();
                    var outColorModPri = new OutputArgument();
                    var outPearlModPri = new OutputArgument();
                    Function.Call(Hash.GET_VEHICLE_MOD_COLOR_1, veiculo, outTypePri, outColorModPri, outPearlModPri);
                    TipoPinturaPrimaria = outTypePri.GetResult<int>();
                    CorPrimaria = outColorModPri.GetResult<int>();
                    CorPerolada = outPearlModPri.GetResult<int>();

                    // Pintura de mod secundaria
                    var outTypeSec = new OutputArgument();
                    var outColorModSec = new OutputArgument();
                    Function.Call(Hash.GET_VEHICLE_MOD_COLOR_2, veiculo, outTypeSec, outColorModSec);
                    TipoPinturaSecundaria = outTypeSec.GetResult<int>();
                    CorSecundaria = outColorModSec.GetResult<int>();
                }

                // Cores personalizadas primaria
                var outCPriR = new OutputArgument();
                var outCPriG = new OutputArgument();
                var outCPriB = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_CUSTOM_PRIMARY_COLOUR, veiculo, outCPriR, outCPriG, outCPriB);
                PersonalizadoPrimarioR = outCPriR.GetResult<int>();
                PersonalizadoPrimarioG = outCPriG.GetResult<int>();
                PersonalizadoPrimarioB = outCPriB.GetResult<int>();
                // The flag is read separately from the RGB values, so RGB values are stored even
                // when no custom colour is set.
                CorPrimariaPersonalizada = Function.Call<bool>(Hash.GET_IS_VEHICLE_PRIMARY_COLOUR_CUSTOM, veiculo);

                // Cores personalizadas secundaria
                var outCSecR = new OutputArgument();
                var outCSecG = new OutputArgument();
                var outCSecB = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_CUSTOM_SECONDARY_COLOUR, veiculo, outCSecR, outCSecG, outCSecB);
                PersonalizadoSecundarioR = outCSecR.GetResult<int>();
                PersonalizadoSecundarioG = outCSecG.GetResult<int>();
                PersonalizadoSecundarioB = outCSecB.GetResult<int>();
                CorSecundariaPersonalizada = Function.Call<bool>(Hash.GET_IS_VEHICLE_SECONDARY_COLOUR_CUSTOM, veiculo);

                // Cores auxiliares (perolada, aro, acabamento, painel)
                var outPearl = new OutputArgument();
                var outRim = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_EXTRA_COLOURS, veiculo, outPearl, outRim);
                // This replaces the pearlescent value read from GET_VEHICLE_MOD_COLOR_1, so the
                // extra-colours native sets the final CorPerolada.
                CorPerolada = outPearl.GetResult<int>();
                CorAro = outRim.GetResult<int>();

                var outInt = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_EXTRA_COLOUR_5, veiculo, outInt);
                CorAcabamento = outInt.GetResult<int>();

                var outDash = new OutputArgument();
                Function.Call(Hash.GET_VEHICLE_EXTRA_COLOUR_6, veiculo, outDash);
                CorPainel = outDash.GetResult<int>();
            }
            catch { }
        }

        /// <summary>
        /// Records slots 0 to 48 in Modificacoes, overwriting existing keys through the indexer.
        /// Without a mod kit, every recorded value is -1.
        /// </summary>
        private void CapturarModificacoes(Vehicle veiculo, bool usarModKit)
        {
            for (int mod = 0; mod < 49; mod++)
            {
                // Pula toggles — capturados separadamente em Capturar
                if (mod == 18 || mod == 22) continue; // turbo e xenon
                // Slot 20 is stored as 1 or -1. With a mod kit it is always -1, because the toggle
                // read is skipped; TemFumacaPneu holds the actual smoke state.
                if (mod == 20)
                {
                    // Tire Smoke: so le o toggle quando o modkit nao esta em uso
                    bool estadoTire = (!usarModKit)
                        ? Function.Call<bool>(Hash.IS_TOGGLE_MOD_ON, veiculo, 20)
                        : false;
                    Modificacoes[mod] = estadoTire ? 1 : -1;
                    continue;
                }
                int valor = usarModKit ? Function.Call<int>(Hash.GET_VEHICLE_MOD, veiculo, mod) : -1;
                Modificacoes[mod] = valor;
            }
        }

        private void CapturarNeon(Vehicle veiculo)
        {
            // Neon sides are indices 0 to 3, matching the four entries of LuzesNeon.
            for (int lado = 0; lado < 4; lado++)
            {
                LuzesNeon[lado] = Function.Call<bool>(Hash.IS_VEHICLE_NEON_LIGHT_ENABLED, veiculo, lado);
            }

            var outR = new OutputArgument();
            var outG = new OutputArgument();
            var outB = new OutputArgument();
            // Overwrites the magenta defaults even when every side is off.
            Function.Call(Hash.GET_VEHICLE_NEON_LIGHTS_COLOUR, veiculo, outR, outG, outB);
            CorNeonR = outR.GetResult<int>();
            CorNeonG = outG.GetResult<int>();
            CorNeonB = outB.GetResult<int>();
        }

        /// <summary>
        /// Instala o ModKit no veiculo. Retorna false se a instalacao falhar.
        /// </summary>
        private bool GarantirModKit(Vehicle veiculo)
        {
            try
            {
                // Any exception from InstallModKit becomes false, and callers then skip mod paint
                // and mod index handling.
                veiculo.Mods.InstallModKit();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string ObterPlaca(Vehicle veiculo)
        {
            // Tries up to three times and waits 50 ms after each empty read. A plate that never
            // appears costs 150 ms before "UNKNOWN" is returned, and a plate that is found is
            // trimmed of spaces.
            for (int tentativa = 0; tentativa < 3; tentativa++)
            {
                string texto = veiculo.Mods.LicensePlate?.Trim();
                if (!string.IsNullOrEmpty(texto)) return texto;
                Script.Wait(50);
            }
            return "UNKNOWN";
        }

        private string ObterEstacaoRadioAtual()
        {
            try
            {
                // A native failure and an empty name both map to "OFF".
                string nome = Function.Call<string>(Hash.GET_PLAYER_RADIO_STATION_NAME);
                return string.IsNullOrEmpty(nome) ? "OFF" : nome;
            }
            catch
            {
                return "OFF";
            }
        }

        // ───────────────────────────────────────────────
        //  SPAWN + APLICACAO
        // ───────────────────────────────────────────────

        public Vehicle Spawnar()
        {
            try
            {
                // A Modelo that is not a decimal integer makes this throw. The catch below turns
                // that into a ticker and a null result.
                var model = new Model(int.Parse(Modelo));
                if (!model.IsLoaded)
                {
                    // Waits up to 1000 ms for the model. If it is still not loaded, the spawn is
                    // dropped and null is returned.
                    model.Request(1000);
                    if (!model.IsLoaded)
                    {
                        Notificacao.PostarTicker("Falha ao carregar modelo " + Modelo, true);
                        return null;
                    }
                }

                var veiculo = Vehicle.Create(model, Posicao, Direcao);
                if (veiculo == null || !veiculo.Exists())
                {
                    Notificacao.PostarTicker("Falha ao criar veículo", true);
                    return null;
                }

                // Set before Aplicar so the vehicle stays persistent while the settings are
                // written. Aplicar sets it again at the end.
                veiculo.IsPersistent = true;

                // Bicicletas contam como modkit disponivel; nos demais instala o ModKit.
                bool modKitOk = Function.Call<bool>(Hash.IS_THIS_MODEL_A_BICYCLE, veiculo.Model.Hash) || GarantirModKit(veiculo);

                // Passes the mod kit result from this spawn, not a stored flag, so a failed
                // install skips the mod paint restore.
                Aplicar(veiculo, modKitOk);

                // Callers receive null for every failure path, so a non-null result is a created
                // vehicle.
                return veiculo;
            }
            catch (Exception ex)
            {
                Notificacao.PostarTicker("[Spawnar] Erro: " + ex.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Aplica todos os dados salvos no veiculo ja spawnado.
        /// <param name="usarModKit">
        /// Quando true, restaura tambem as pinturas de mod primaria e secundaria.
        /// </param>
        /// </summary>
        public void Aplicar(Vehicle veiculo, bool usarModKit = true)
        {
            try
            {
                // Hides and freezes the vehicle while settings are written. If any step throws,
                // the catch skips the remaining steps, and the vehicle stays hidden and frozen.
                veiculo.IsVisible = false;
                veiculo.IsPositionFrozen = true;

                // 1. Cores basicas primaria/secundaria
                Function.Call(Hash.SET_VEHICLE_COLOURS, veiculo, CorPrimaria, CorSecundaria);

                // 2. Pinturas de mod primaria e secundaria (so com modkit)
                if (usarModKit)
                {
                    // Pintura: mod primaria
                    if (TipoPinturaPrimaria >= 1 && TipoPinturaPrimaria <= 10)
                    {
                        // Sends CorPrimaria and CorPerolada, which capture filled from the mod
                        // paint and extra-colour natives.
                        Function.Call(Hash.SET_VEHICLE_MOD_COLOR_1, veiculo, TipoPinturaPrimaria, CorPrimaria, CorPerolada);
                    }

                    // Pintura: mod secundaria
                    if (TipoPinturaSecundaria >= 1 && TipoPinturaSecundaria <= 10)
                    {
                        Function.Call(Hash.SET_VEHICLE_MOD_COLOR_2, veiculo, TipoPinturaSecundaria, CorSecundaria);
                    }
                }

                // 3. Cores personalizadas (RGB)
                if (CorPrimariaPersonalizada)
                    Function.Call(Hash.SET_VEHICLE_CUSTOM_PRIMARY_COLOUR, veiculo, PersonalizadoPrimarioR, PersonalizadoPrimarioG, PersonalizadoPrimarioB);
                // Runs after the mod paint calls, so when the flag is set, the custom RGB colour
                // replaces the indexed one.
                if (CorSecundariaPersonalizada)
                    Function.Call(Hash.SET_VEHICLE_CUSTOM_SECONDARY_COLOUR, veiculo, PersonalizadoSecundarioR, PersonalizadoSecundarioG, PersonalizadoSecundarioB);

                // 4. Cores auxiliares (perolada/aro + acabamento + painel) — sempre restaura
                Function.Call(Hash.SET_VEHICLE_EXTRA_COLOURS, veiculo, CorPerolada, CorAro);
                // Extra colours 5 and 6 are written whatever the mod kit state.
                Function.Call(Hash.SET_VEHICLE_EXTRA_COLOUR_5, veiculo, CorAcabamento);
                Function.Call(Hash.SET_VEHICLE_EXTRA_COLOUR_6, veiculo, CorPainel);

                // 5. Extras: 14 slots
                for (int extra = 1; extra <= 14; extra++)
                {
                    // The third argument is the disable flag: a saved true extra sends 0 to turn
                    // it on, and a false one sends -1, a non-zero value that turns it off.
                    Function.Call(Hash.SET_VEHICLE_EXTRA, veiculo, extra, Extras[extra] ? 0 : -1);
                }

                // 6. Aparencia (sujeira, tint de vidro, livery, placa)
                veiculo.DirtLevel = NivelSujeira;
                veiculo.Mods.WindowTint = (VehicleWindowTint)TintaVidro;
                veiculo.Mods.Livery = Pintura;
                veiculo.Mods.LicensePlate = Placa;
                // Runs after the plate text, restoring the plate style index captured with
                // GET_VEHICLE_NUMBER_PLATE_TEXT_INDEX.
                Function.Call(Hash.SET_VEHICLE_NUMBER_PLATE_TEXT_INDEX, veiculo, TipoPlaca);

                // 7. Mods: aplica via SetVehicleMod(index,value);
                //    rodas 23/24 levam a variacao de pneus personalizados.
                veiculo.Mods.WheelType = (VehicleWheelType)TipoRoda; // antes das rodas: trocar o tipo as remove
                foreach (var mod in Modificacoes)
                {
                    // Only values below -1 are skipped, so the -1 entries recorded without a mod
                    // kit are still sent.
                    if (mod.Value < -1) continue; // SetVehicleMod invalido
                    // Example: key 23 with PneusPersonalizadosDianteiros true sends custom tyres
                    // for the front wheels. Every key other than 23 and 24 sends false.
                    bool pneusPersonalizados = false;
                    if (mod.Key == 23) pneusPersonalizados = PneusPersonalizadosDianteiros;
                    else if (mod.Key == 24) pneusPersonalizados = PneusPersonalizadosTraseiros;

                    Function.Call(Hash.SET_VEHICLE_MOD, veiculo, mod.Key, mod.Value, pneusPersonalizados);
                }

                // Inverts the stored flag: PneusBlindados true sends false, so the tyres cannot
                // burst.
                Function.Call(Hash.SET_VEHICLE_TYRES_CAN_BURST, veiculo, !PneusBlindados);

                // 8. Toggles (turbo 18, fumaca de pneu 20, xenon 22)
                Function.Call(Hash.TOGGLE_VEHICLE_MOD, veiculo, 18, TemTurbo);
                // Runs after the mod loop, so this toggle replaces whatever value the loop sent
                // for slot 20.
                Function.Call(Hash.TOGGLE_VEHICLE_MOD, veiculo, 20, TemFumacaPneu);
                Function.Call(Hash.TOGGLE_VEHICLE_MOD, veiculo, 22, TemFarolXenon);

                // Cor do xenon
                if (TemFarolXenon && CorXenon >= 0)
                    Function.Call(Hash.SET_VEHICLE_XENON_LIGHT_COLOR_INDEX, veiculo, CorXenon);

                // 9. Tyre smoke color
                Function.Call(Hash.SET_VEHICLE_TYRE_SMOKE_COLOR, veiculo, FumacaPneuR, FumacaPneuG, FumacaPneuB);

                // 10. Neon
                for (int lado = 0; lado < 4; lado++)
                {
                    Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, veiculo, lado, LuzesNeon[lado]);
                }
                // The colour is written even when all four sides are disabled.
                Function.Call(Hash.SET_VEHICLE_NEON_LIGHTS_COLOUR, veiculo, CorNeonR, CorNeonG, CorNeonB);

                // 11. Combustivel
                veiculo.FuelLevel = NivelCombustivel;

                // 12. Radio — so aplica se tinha rádio ligado

                if (!string.IsNullOrEmpty(EstacaoRadio) && EstacaoRadio != "OFF")
                {
                    // Applies the station name that was captured from the player rather than from
                    // the vehicle.
                    Function.Call(Hash.SET_VEH_RADIO_STATION, veiculo, EstacaoRadio);
                }

                // 13. Angulo de direcao
                if (AnguloDirecao != 0f)
                {
                    // A captured angle of exactly 0 leaves the steering as spawned.
                    veiculo.SteeringAngle = AnguloDirecao;
                }

                // 14. Teto conversivel
                if (EstadoTetoConversivel == 2)
                    Function.Call(Hash.LOWER_CONVERTIBLE_ROOF, veiculo, true);
                else if (EstadoTetoConversivel == 0)
                    Function.Call(Hash.RAISE_CONVERTIBLE_ROOF, veiculo, true);

                // 15. Trava
                veiculo.LockStatus = StatusTrava;
                // Congela o veiculo quando esta travado
                veiculo.IsPositionFrozen = (StatusTrava == VehicleLockStatus.Locked);
                // Visibility comes back only here, after every step has succeeded. Locked vehicles
                // end frozen and all others end unfrozen.
                veiculo.IsVisible = true;
                veiculo.IsPersistent = true;
            }
            catch (Exception ex)
            {
                // The error is only posted, so the caller still holds the vehicle in whatever
                // partial state the steps left it.
                Notificacao.PostarTicker("[Aplicar] Erro: " + ex.Message, true);
            }
        }
    }
}
