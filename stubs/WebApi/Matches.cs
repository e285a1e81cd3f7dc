// Stand-in for the outside web API, continued: api/classique/classijeu.serveur.php, the records
// the game server keeps of its matches (created, moves and draws, contests, additional minutes,
// adjournments, forfeits, ends with ELO changes), the lists by player and state, retrieval, the
// ELO ranks, delayed-game matchmaking, the cleaning lists, and the server checker's alert.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    public partial class Server
    {
        // Game.MatchState and ClientServer.PlayerGameStateIn ordinals, as the code reads them.
        private const int InProgress = 0, Adjourned = 1, Ended = 2, Canceled = 3, WaitForOpponent = 4, WaitForCancel = 5,
            WaitForOpponentAccept = 6, RemindToPlay = 7, CanForceOpponentAbandon = 8;
        private const int Playing = 0, Disconnected = 1, EndedGame = 2, Forfeit = 3;
        // Round contest states (GameRoundInBackupJson): 0 cannot, 1 can be contested, 2 rightly, 3 wrongly, 4 not contested.
        private const int CanBeContested = 1, RightlyContested = 2, WronglyContested = 3, NotContested = 4;

        private static readonly TimeSpan RemindAfter = TimeSpan.FromDays(2), ForceAbandonAfter = TimeSpan.FromDays(7),
            NoAnswerAfter = TimeSpan.FromDays(7), InactiveAfter = TimeSpan.FromDays(30);
        private const int StartRating = 1500, RatingFactor = 32;

        private JObject Backup(NameValueCollection f)
        {
            var action = Need(f, "action");
            switch (action)
            {
                case "creer_match":
                    return CreateMatch(f);
                case "liste_matchs":
                    return ListMatches(f);
                case "chercher_match":
                    return FindMatch(f);
                case "nettoyage":
                    return Clean(Need(f, "nettoyer"));
                case "cotes_ELO":
                    return Ok(new JObject { ["cotes"] = Table("cotes").DeepClone() });
                case "alerte_serveur_down":
                    Mail("admin", "Serveur de jeu injoignable", "Le vérificateur de serveur n'a pas pu joindre le serveur de jeu.");
                    return Ok();
            }

            var match = (JObject)Table("matchs")[Need(f, "id_match")] ?? throw new Refusal($"Le match n°{f["id_match"]} n'existe pas.");
            var context = (JObject)match["contexte"];
            var players = (JArray)match["joueurs"];
            var rounds = (JObject)match["partie"]["coups"];
            switch (action)
            {
                case "recup_match":
                    return Ok(new JObject { ["match"] = Output(match) });
                case "accepter_match":
                case "decliner_match":
                    if ((int)match["etat"] != WaitForOpponentAccept) throw new Refusal("Cette invitation n'est plus valable.");
                    if (action == "decliner_match") return End(match, true);
                    match["etat"] = InProgress;
                    match["_activite"] = DateTime.UtcNow;
                    return Ok(Ratings(match));
                case "enreg_coup":
                {
                    var player = players[PlayerIndex(f, "index_joueur", players)];
                    rounds[Number(f, "numero").ToString()] = new JObject
                    {
                        ["index_joueur"] = players.IndexOf(player),
                        ["debut"] = f["debut"],
                        ["chevalet"] = player["chevalet"],
                        ["echange"] = f["echange"] ?? "",
                        ["conteste"] = (bool?)match["parametres"]["contestation_manuelle"] == true ? CanBeContested : 0,
                        ["mot"] = f["mot"] ?? "",
                        ["ref"] = string.IsNullOrEmpty(f["ref"]) ? "-" : f["ref"],
                        ["score"] = int.TryParse(f["score"], out var score) ? score : 0,
                        ["scrabble"] = f["scrabble"] == "true",
                        ["temps"] = Number(f, "temps"),
                        ["appuis"] = new JArray(Split(f["appuis"]).Select(int.Parse)),
                        ["invalide"] = new JArray(Split(f["invalide"])),
                        ["minute_additionnelle"] = context["minute_additionnelle"],
                        ["temps_expire"] = f["temps_expire"] == "true"
                    };
                    player["chevalet"] = f["reliquat_chevalet"] ?? "";
                    match["_activite"] = DateTime.UtcNow;
                    return Ok();
                }
                case "pioche":
                {
                    var player = players[PlayerIndex(f, "index_joueur", players)];
                    player["chevalet"] = (string)player["chevalet"] + f["pioche"];
                    context["index_joueur"] = PlayerIndex(f, "index_joueur_suivant", players);
                    context["numero_coup"] = rounds.Count + 1;
                    context["sac"] = f["sac"] ?? "";
                    context["temps"] = 0;
                    context["minute_additionnelle"] = false;
                    if ((int)match["etat"] is RemindToPlay or CanForceOpponentAbandon) match["etat"] = InProgress;
                    match["_activite"] = DateTime.UtcNow;
                    return Ok();
                }
                case "annuler_coup_precedent":
                {
                    // The last recorded round is taken back and replayed with the racks and bag sent.
                    var last = LastRound(rounds);
                    var racks = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Need(f, "chevalets"))));
                    for (var i = 0; i < players.Count && i < racks.Count; i++) players[i]["chevalet"] = racks[i];
                    context["numero_coup"] = int.Parse(last.Name);
                    context["index_joueur"] = last.Value["index_joueur"];
                    context["sac"] = f["sac"] ?? "";
                    last.Remove();
                    return Ok();
                }
                case "conteste":
                {
                    // A rack and a bag are sent only when the word was rightly contested: the move
                    // no longer counts and the rack goes back to the player who made it; a wrong
                    // contest costs the contester the room's contest penalty.
                    var round = LastRound(rounds).Value;
                    var contester = PlayerIndex(f, "index_joueur_contestant", players);
                    if (string.IsNullOrEmpty(f["chevalet"]))
                    {
                        round["conteste"] = WronglyContested;
                        AddPenalty(match, contester, "penalite_conteste");
                    }
                    else
                    {
                        round["conteste"] = RightlyContested;
                        players[(int)round["index_joueur"]]["chevalet"] = f["chevalet"];
                        context["sac"] = f["sac"] ?? "";
                    }
                    return Ok();
                }
                case "conteste_timeout":
                    LastRound(rounds).Value["conteste"] = NotContested;
                    return Ok();
                case "minute_additionnelle":
                    context["minute_additionnelle"] = true;
                    AddPenalty(match, (int)context["index_joueur"], "penalite_minute");
                    return Ok();
                case "deconnexion":
                    players[PlayerIndex(f, "index_joueur", players)]["etat"] = Disconnected;
                    if (f["temps"] != null) context["temps"] = Number(f, "temps");
                    return Ok();
                case "reconnexion":
                    players[PlayerIndex(f, "index_joueur", players)]["etat"] = Playing;
                    return Ok();
                case "ajournement":
                    match["etat"] = Adjourned;
                    match["date_ajournement"] = Today;
                    return Ok();
                case "reprise":
                    match["etat"] = InProgress;
                    match.Remove("date_ajournement");
                    return Ok();
                case "annulation":
                    match["etat"] = WaitForCancel;
                    context["index_joueur_annulation"] = PlayerIndex(f, "index_joueur", players);
                    return Ok();
                case "refuser_annulation":
                    match["etat"] = InProgress;
                    context["index_joueur_annulation"] = -1;
                    return Ok();
                case "abandon":
                {
                    // With fewer than two players left the match ends, the forfeiting player losing it.
                    var player = players[PlayerIndex(f, "index_joueur", players)];
                    player["etat"] = Forfeit;
                    player["abandon_coup"] = context["numero_coup"];
                    if (!string.IsNullOrEmpty(f["sac"])) context["sac"] = f["sac"];
                    return players.Count(p => (int)p["etat"] != Forfeit) < 2 ? End(match, false) : Ok();
                }
                case "finir_match":
                    return End(match, f["annule"] == "true");
                default:
                    throw new Refusal($"Action inconnue : {action}.");
            }
        }

        private JObject CreateMatch(NameValueCollection f)
        {
            var players = JArray.Parse(Decode(f, "joueurs"));
            var settings = JObject.Parse(Decode(f, "parametres"));
            var game = JObject.Parse(Decode(f, "partie"));
            if (players.Count == 0) throw new Refusal("Le match n'a aucun joueur.");
            foreach (JObject player in players) Describe(player);
            var id = (int?)state["prochain_id"] ?? 1;
            state["prochain_id"] = id + 1;
            var waitsForOpponent = players.Count < 2 || Id(players[1]) == "";
            var context = new JObject
            {
                ["index_joueur"] = 0, ["minute_additionnelle"] = false, ["numero_coup"] = 1, ["sac"] = game["sac"],
                ["sac_initial"] = game["sac_initial"], ["temps"] = 0, ["index_joueur_annulation"] = -1
            };
            game.Remove("sac");
            game.Remove("sac_initial");
            game["coups"] = new JObject();
            var match = new JObject
            {
                ["id"] = id, ["date_debut"] = Today, ["date_fin"] = "",
                ["etat"] = (bool?)settings["differe"] != true ? InProgress : waitsForOpponent ? WaitForOpponent : WaitForOpponentAccept,
                ["contexte"] = context, ["joueurs"] = players, ["parametres"] = settings, ["partie"] = game,
                ["_penalites"] = new JArray(players.Select(_ => 0)), ["_activite"] = DateTime.UtcNow
            };
            Table("matchs")[id.ToString()] = match;
            var answer = Ratings(match);
            answer.AddFirst(new JProperty("id_match", id));
            return Ok(answer);
        }

        /// <summary>liste_matchs: the player's matches of the given kind (live or delayed) and states.</summary>
        private JObject ListMatches(NameValueCollection f)
        {
            var playerId = f["licence_joueur"] ?? Need(f, "login_joueur");
            var delayed = Need(f, "differe") == "true";
            var states = JArray.Parse(Need(f, "etat_parmi")).Select(s => (int)s).ToList();
            var list = Matches().Where(m => IsDelayed(m) == delayed && states.Contains((int)m["etat"])
                                            && m["joueurs"].Any(p => Id(p) == playerId)
                                            && (f["id_tournoi"] == null || (string)m["id_tournoi"] == f["id_tournoi"]));
            return Ok(new JObject { ["liste_matchs"] = new JArray(list.Select(Output)) });
        }

        /// <summary>
        /// chercher_match: style 0 normal (7 drawn, 7 played), 1 original (the game settings sent),
        /// 2 either. An open matchmaking game of another player with the same ranking and
        /// dictionary settings is joined; none gives id 0. Style 1 without settings lists the game
        /// settings of the open games.
        /// </summary>
        private JObject FindMatch(NameValueCollection f)
        {
            var playerId = Need(f, "licence");
            var style = Number(f, "style");
            var wanted = JObject.Parse(Decode(f, "parametres"));
            var game = f["partie"] == null ? null : JObject.Parse(Decode(f, "partie"));
            var open = Matches().Where(m => (int)m["etat"] == WaitForOpponent && Id(m["joueurs"][0]) != playerId
                                            && (bool?)m["parametres"]["ELO"] == (bool?)wanted["ELO"]
                                            && (bool?)m["parametres"]["consultation_ods"] == (bool?)wanted["consultation_ods"]).ToList();
            if (style == 1 && game == null)
            {
                var kinds = open.Select(GameSettings).GroupBy(g => g.ToString()).Select(g => g.First());
                return Ok(new JObject { ["styles"] = new JObject(kinds.Select((g, i) => new JProperty(i.ToString(), g))) });
            }
            var match = open.FirstOrDefault(m => style == 2
                                                 || (style == 0 && (int)m["partie"]["nb_tirees"] == 7 && (int)m["partie"]["nb_jouees"] == 7)
                                                 || (style == 1 && JToken.DeepEquals(GameSettings(m), game)));
            if (match == null) return Ok(new JObject { ["id_match"] = 0 });
            var players = (JArray)match["joueurs"];
            if (players.Count < 2) players.Add(new JObject { ["chevalet"] = "" });
            var joiner = (JObject)players[1];
            joiner.Remove("login");
            joiner[long.TryParse(playerId, out _) ? "licence" : "login"] = playerId;
            Describe(joiner);
            match["etat"] = InProgress;
            match["_activite"] = DateTime.UtcNow;
            return Ok(new JObject { ["id_match"] = match["id"], ["match"] = Output(match) });
        }

        /// <summary>
        /// nettoyage: cancels the delayed games left without opponent or answer, and any match
        /// left inactive; marks the delayed games whose player to play is late to be reminded, or
        /// to be forfeited by the opponent. Each listed as {"id": [player ids..., turn index]}.
        /// </summary>
        private JObject Clean(string kind)
        {
            var listed = new JObject();
            foreach (var match in Matches().ToList())
            {
                var idle = DateTime.UtcNow - (DateTime)match["_activite"];
                var current = (int)match["etat"];
                int? next;
                switch (kind)
                {
                    case "annuler_matchs_differes_sans_adversaire":
                        next = current == WaitForOpponent && idle > NoAnswerAfter ? Canceled : null;
                        break;
                    case "annuler_matchs_differes_sans_reponse":
                        next = current == WaitForOpponentAccept && idle > NoAnswerAfter ? Canceled : null;
                        break;
                    case "annuler_matchs_inactifs":
                        next = current is InProgress or Adjourned or WaitForCancel or RemindToPlay or CanForceOpponentAbandon && idle > InactiveAfter ? Canceled : null;
                        break;
                    case "lister_matchs_differes_a_relancer":
                        next = IsDelayed(match) && current == InProgress && idle > RemindAfter ? RemindToPlay : null;
                        break;
                    case "lister_matchs_differes_peut_forcer_abandon":
                        next = IsDelayed(match) && current is InProgress or RemindToPlay && idle > ForceAbandonAfter ? CanForceOpponentAbandon : null;
                        break;
                    default:
                        throw new Refusal($"Nettoyage inconnu : {kind}.");
                }
                if (next == null) continue;
                if (next == Canceled) End(match, true);
                else match["etat"] = next;
                listed[(string)match["id"]] = new JArray(match["joueurs"].Select(Id).Append((string)match["contexte"]["index_joueur"]));
            }
            return Ok(new JObject { ["matchs"] = listed });
        }

        /// <summary>
        /// Ends (or cancels) the match once; a ranked match that ends moves the first two
        /// players' ratings by Elo (factor 32) from the result: a forfeit loses, else the totals
        /// decide. Later calls answer the same changes.
        /// </summary>
        private JObject End(JObject match, bool canceled)
        {
            if (match["_fin"] == null)
            {
                var players = (JArray)match["joueurs"];
                var end = new JObject();
                if (!canceled && (bool?)match["parametres"]["ELO"] == true && players.Count >= 2)
                {
                    var totals = Totals(match);
                    var result = (int)players[0]["etat"] == Forfeit ? 0 : (int)players[1]["etat"] == Forfeit ? 1 : Math.Sign(totals[0] - totals[1]) / 2.0 + 0.5;
                    int rating1 = Rating(Id(players[0])), rating2 = Rating(Id(players[1]));
                    var change = (int)Math.Round(RatingFactor * (result - 1 / (1 + Math.Pow(10, (rating2 - rating1) / 400.0))));
                    Table("cotes")[Id(players[0])] = rating1 + change;
                    Table("cotes")[Id(players[1])] = rating2 - change;
                    end = new JObject { ["cote1"] = rating1 + change, ["cote2"] = rating2 - change, ["evol1"] = change, ["evol2"] = -change };
                }
                foreach (var player in players.Where(p => (int)p["etat"] != Forfeit)) player["etat"] = EndedGame;
                match["etat"] = canceled ? Canceled : Ended;
                match["date_fin"] = Today;
                match["_fin"] = end;
            }
            return Ok((JObject)match["_fin"].DeepClone());
        }

        /// <summary>cote1 and cote2 of a ranked match (1500 for a new player); none for an unranked one.</summary>
        private JObject Ratings(JObject match)
        {
            var players = (JArray)match["joueurs"];
            if ((bool?)match["parametres"]["ELO"] != true || players.Count < 2) return new JObject();
            var answer = new JObject();
            for (var i = 0; i < 2; i++)
            {
                var id = Id(players[i]);
                answer["cote" + (i + 1)] = Rating(id);
                if (id != "") Table("cotes")[id] = Rating(id);
            }
            return answer;
        }

        private int Rating(string playerId) => (int?)Table("cotes")[playerId] ?? StartRating;

        private void Describe(JObject player)
        {
            var names = Names(player);
            player["prenom"] = names[0];
            player["nom"] = names[1];
            player["etat"] ??= Playing;
            player["id_equipe"] ??= 0;
            player["abandon_coup"] ??= 0;
        }

        private void AddPenalty(JObject match, int playerIndex, string setting) =>
            match["_penalites"][playerIndex] = (int)match["_penalites"][playerIndex] + ((int?)match["parametres"][setting] ?? 0);

        /// <summary>Each player's total: the scores of their moves not rightly contested, plus their penalties.</summary>
        private static int[] Totals(JObject match)
        {
            var totals = match["_penalites"].Select(p => (int)p).ToArray();
            foreach (var round in ((JObject)match["partie"]["coups"]).PropertyValues())
            {
                if ((int)round["conteste"] != RightlyContested) totals[(int)round["index_joueur"]] += (int)round["score"];
            }
            return totals;
        }

        /// <summary>The match as the site sends it: without the fields it keeps for itself, with the totals.</summary>
        private static JObject Output(JObject match)
        {
            var copy = (JObject)match.DeepClone();
            copy.Properties().Where(p => p.Name.StartsWith("_")).ToList().ForEach(p => p.Remove());
            copy["cumuls"] = new JArray(Totals(match));
            return copy;
        }

        private System.Collections.Generic.IEnumerable<JObject> Matches() => Table("matchs").PropertyValues().Cast<JObject>();

        private static JObject GameSettings(JObject match) => new JObject(((JObject)match["partie"]).Properties().Where(p => p.Name != "coups"));

        private static JProperty LastRound(JObject rounds) =>
            rounds.Properties().OrderBy(p => int.Parse(p.Name)).LastOrDefault() ?? throw new Refusal("Aucun coup n'est enregistré pour ce match.");

        private static bool IsDelayed(JObject match) => (bool?)match["parametres"]["differe"] == true;

        private static string Id(JToken player) => (string)(player["bot"] ?? player["licence"] ?? player["login"]);

        private static int PlayerIndex(NameValueCollection f, string name, JArray players)
        {
            var index = Number(f, name);
            return index >= 0 && index < players.Count ? index : throw new Refusal($"Paramètre invalide : {name}.");
        }

        private static string[] Split(string list) => string.IsNullOrEmpty(list) ? Array.Empty<string>() : list.Split(',');

        private static string Decode(NameValueCollection f, string name) => Encoding.UTF8.GetString(Convert.FromBase64String(Need(f, name)));

        private static string Today => DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }
}
