/*
 * Keeps the current display language and a table of message keys, each with a Portuguese and an
 * English text. DefinirDoConfig turns the Language value from the settings file into an Idioma
 * value. T looks up a key, picks the text for the current language and, when arguments are given,
 * fills its {n} placeholders with string.Format. A key that is not in the table comes back
 * unchanged, so a missing entry shows the raw key on screen instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace VehiclePersistence
{
    /// <summary>
    /// Sistema de idiomas para o menu e as mensagens do script.
    /// Idioma e definido em PersistenceV4.ini ([Idioma] Language = pt ou en).
    /// </summary>
    internal static class Localizacao
    {
        /// <summary>
        /// Only two numeric values exist: Portugues and PortuguesBrasil are both 0, and Ingles is
        /// 1.
        /// </summary>
        public enum Idioma
        {
            Portugues,
            /// <summary>
            /// Because this alias shares Portugues's value, comparisons against Portugues also hold
            /// for PortuguesBrasil.
            /// </summary>
            PortuguesBrasil = Portugues,
            Ingles
        }

        /// <summary>
        /// Idioma cujo texto e devolvido por T().
        /// </summary>
        public static Idioma Atual = Idioma.Portugues;

        /// <summary>
        /// Only "en" or "english", in any letter case, select English. Any other value, including
        /// null, an empty string, "pt" or "en-US", selects Portuguese. For example, "EN" gives
        /// Ingles and "en-US" gives Portugues.
        /// </summary>
        public static void DefinirDoConfig(string valorConfig)
        {
            if (string.Equals(valorConfig, "en", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(valorConfig, "english", StringComparison.OrdinalIgnoreCase))
                Atual = Idioma.Ingles;
            else
                Atual = Idioma.Portugues;
        }

        /// <summary>
        /// When no arguments are passed, the text is returned without formatting, so
        /// T("rotulo_personagem") gives "Personagem: {0}" with the braces intact.
        /// T("limite_atingido", 150) in English gives "Limit of 150 vehicles reached!". If a text
        /// refers to an index beyond the arguments given, string.Format throws FormatException.
        /// </summary>
        public static string T(string chave, params object[] args)
        {
            // A key absent from the table returns the key string itself.
            if (!Textos.TryGetValue(chave, out var par)) return chave;
            // Any value other than Portugues (numeric 0) takes the English text.
            string fmt = Atual == Idioma.Portugues ? par.pt : par.en;
            // Passing a null array skips formatting just as an empty argument list does.
            return (args != null && args.Length > 0) ? string.Format(fmt, args) : fmt;
        }

        /// <summary>
        /// Keys are matched case-sensitively. The initialiser uses the indexer, so a repeated key
        /// would keep its last pair without an error. Game text tokens such as ~b~ and ~s~ are
        /// stored in the text and passed through unchanged. Every text with placeholders needs the
        /// same {n} indexes in both languages, because the same arguments fill either one.
        /// </summary>
        private static readonly Dictionary<string, (string pt, string en)> Textos =
            new Dictionary<string, (string, string)>
            {
                // Menu principal
                ["menu_subtitulo"] = ("Menu Principal", "Main Menu"),
                ["rotulo_personagem"] = ("Personagem: {0}", "Character: {0}"),
                ["rotulo_personagem_desc"] = ("Personagem ativo no momento", "Currently active character"),
                ["personagem_padrao"] = ("Desconhecido", "Unknown"),
                ["item_travar_titulo"] = ("Travar / Destravar", "Lock / Unlock"),
                ["item_travar_desc"] = (
                    "Dentro do carro: salva e tranca. Perto de um salvo: alterna a trava.",
                    "Inside the car: saves and locks it. Near a saved one: toggles the lock."),
                ["item_convocar_titulo"] = ("Convocar Último Salvo", "Summon Last Saved"),
                ["item_convocar_desc"] = (
                    "Teleporta ou recria o último veículo salvo por você",
                    "Teleports or recreates the last vehicle you saved"),
                ["submenu_veiculos_titulo"] = ("Veículos Salvos", "Saved Vehicles"),
                ["submenu_veiculos_subtitulo"] = ("Selecione para convocar", "Select to summon"),
                ["submenu_remover_titulo"] = ("Remover Veículo", "Remove Vehicle"),
                ["submenu_remover_subtitulo"] = ("Selecione para remover", "Select to remove"),
                ["item_recarregar_titulo"] = ("Recarregar do Disco", "Reload From Disk"),
                ["item_recarregar_desc"] = (
                    "Recarrega os veículos salvos deste personagem",
                    "Reloads this character's saved vehicles"),
                ["item_status_titulo"] = ("Status", "Status"),
                ["item_status_desc"] = (
                    "Mostra estatísticas dos veículos salvos deste personagem",
                    "Shows statistics about this character's saved vehicles"),
                ["item_idioma_titulo"] = ("Idioma", "Language"),
                ["item_idioma_desc"] = (
                    "Altera o idioma do menu e das notificações",
                    "Changes the menu and notification language"),
                ["idioma_pt"] = ("Português", "Portuguese"),
                ["idioma_en"] = ("Inglês", "English"),
                ["item_idioma_atual"] = ("Idioma atual: {0}", "Current language: {0}"),
                ["acao_salvar_travar"] = ("SALVAR e TRAVAR", "SAVE and LOCK"),
                ["rotulo_personagem_status"] = (
                    "Salvos deste personagem: {0} | Michael: {1} | Franklin: {2} | Trevor: {3}",
                    "Vehicles saved for this character: {0} | Michael: {1} | Franklin: {2} | Trevor: {3}"),
                ["ultimo_veiculo_personagem"] = (
                    "Último veículo salvo de {0}: {1}",
                    "Last vehicle saved by {0}: {1}"),
                ["ultima_placa_definida"] = (
                    "Última placa definida como: {0}",
                    "Last plate set as: {0}"),
                ["nenhum_veiculo_salvo"] = ("Nenhum veículo salvo", "No vehicles saved"),
                ["salve_primeiro"] = ("Salve um veículo primeiro", "Save a vehicle first"),
                ["nada_para_remover"] = ("Nada para remover", "Nothing to remove"),
                ["clique_para_remover"] = (
                    "Clique para remover este veículo",
                    "Click to remove this vehicle"),
                ["no_mundo"] = ("NO MUNDO", "IN WORLD"),
                ["salvo_etiqueta"] = ("SALVO", "SAVED"),
                ["teleportar_para_voce"] = ("Teleportar até você", "Teleport to you"),
                ["convocar_desc"] = ("Convocar", "Summon"),
                ["travado"] = ("TRAVADO", "LOCKED"),
                ["destravado"] = ("DESTRAVADO", "UNLOCKED"),
                ["status_veiculo_notif"] = ("Veículo {0} {1}!", "Vehicle {0} {1}!"),
                ["veiculo_salvo_travado"] = (
                    "Veículo {0} SALVO e TRAVADO!",
                    "Vehicle {0} SAVED and LOCKED!"),
                ["veiculo_teleportado"] = ("Veículo {0} teleportado!", "Vehicle {0} teleported!"),
                ["veiculo_convocado"] = ("Veículo {0} convocado!", "Vehicle {0} summoned!"),
                ["veiculo_removido"] = ("Veículo {0} removido.", "Vehicle {0} removed."),
                ["veiculo_nao_encontrado"] = ("Veículo {0} não encontrado.", "Vehicle {0} not found."),
                ["nenhum_salvo_ainda"] = ("Nenhum veículo salvo ainda.", "No vehicles saved yet."),
                ["falha_gerar_placa"] = (
                    "Não foi possível gerar uma placa válida para o veículo!",
                    "Could not generate a valid plate for the vehicle!"),
                ["limite_atingido"] = ("Limite de {0} veículos atingido!", "Limit of {0} vehicles reached!"),
                ["nenhum_veiculo_proximo"] = (
                    "Nenhum veículo salvo por perto (máx {0}m). Entre em um veículo para salvar.",
                    "No saved vehicle nearby (max {0}m). Get in a vehicle to save it."),
                ["esperar_recarga"] = ("Aguardar {0}s", "Wait {0}s"),
                ["recarregado_do_disco"] = (
                    "Veículos recarregados do disco!",
                    "Vehicles reloaded from disk!"),
                ["conflito_placa"] = (
                    "Veículo com {0} - nova placa gerada automaticamente: {1}",
                    "Vehicle with {0} - new plate automatically generated: {1}"),
                ["motivo_placa_vazia"] = ("placa vazia", "empty plate"),
                ["motivo_placa_conflito"] = ("placa '{0}' em conflito com outro veículo", "plate '{0}' conflicting with another vehicle"),
                ["texto_ajuda"] = (
                    "Pressione {0} para {1} o veículo ~b~{2}~s~",
                    "Press {0} to {1} the vehicle ~b~{2}~s~"),
                ["acao_travar"] = ("Travar", "Lock"),
                ["acao_destravar"] = ("Destravar", "Unlock"),
                ["dica_tecla"] = (
                    "~b~{0}~s~ (teclado) ou ~b~D-Pad~s~ (controle)",
                    "~b~{0}~s~ (keyboard) or ~b~D-Pad~s~ (controller)"),
                ["inicializacao_carregada"] = ("Persistence V4 carregado!", "Persistence V4 loaded!"),
                ["inicializacao_dica_travar"] = (
                    "L ou Seta Direita (controle) = Travar/Destravar",
                    "L or D-Pad Right (controller) = Lock/Unlock"),
                ["inicializacao_dica_menu"] = (
                    "RB + X (controle) = Menu",
                    "RB + X (controller) = Menu"),
                ["personagem_alternado"] = ("Veículos ativos: {0}", "Active vehicles: {0}"),
                ["contagem_carregada"] = (
                    "{0} veículo(s) de {1} carregado(s) do disco.",
                    "{0} vehicle(s) from {1} loaded from disk."),
                ["salvamento_auto_feito"] = (
                    "Salvamento automático: {0} veículo(s) de {1} salvos no disco.",
                    "Autosave: {0} vehicle(s) from {1} saved to disk."),
                ["veiculo_desapareceu"] = (
                    "Veículo {0} desapareceu - recriando...",
                    "Vehicle {0} disappeared - recreating..."),
                ["veiculo_recriado"] = (
                    "Veículo {0} recriado!",
                    "Vehicle {0} recreated!"),
                ["relatorio_status"] = (
                    "Personagem: {0} | Salvos: {1} | Ativos no mundo: {2} | Travados: {3} | Destravados: {4}",
                    "Character: {0} | Saved: {1} | Active in world: {2} | Locked: {3} | Unlocked: {4}"),
                ["veiculo_spawnado"] = (
                    "Veículo {0} spawnado!",
                    "Vehicle {0} spawned!"),
                ["veiculo_despawnado"] = (
                    "Veículo {0} despawnado.",
                    "Vehicle {0} despawned."),
                ["veiculo_pertence"] = (
                    "Veículo pertence a {0}!",
                    "Vehicle belongs to {0}!"),
            };
    }
}
