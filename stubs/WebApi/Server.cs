// Stand-in for the outside web API (the site's api/ endpoints that the program calls): an HTTP
// server on 127.0.0.1 that answers each endpoint with the fields the code reads, computed from
// what it was sent and kept in <folder>/state.json. It activates, extends and deactivates no key
// and mints no token of any kind, so every licence and subscription check stays in force.
// This file: the host, accounts (classijeu.client.php), the website password check, the app
// version and the licensed-players database; Matches.cs: classijeu.serveur.php.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Data.Sqlite;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApi
{
    public static class Program
    {
        /// <summary>Arguments: [port (8085)] [data folder (~/.classijeu-webapi)]. Stops on Ctrl+C.</summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".classijeu-webapi"));
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            var server = new Server(folder);
            server.Start(port);
            Console.WriteLine($"API web de substitution sur http://127.0.0.1:{port}/ (données : {folder}), Ctrl+C pour arrêter.");
            stop.Wait();
            server.Stop();
        }
    }

    /// <summary>A request the site refuses; answered {"ok":"false","erreur":message}.</summary>
    public class Refusal : Exception
    {
        public Refusal(string message) : base(message)
        {
        }
    }

    public partial class Server
    {
        /// <summary>The activation server's public key, the one the program checks its tokens with.</summary>
        private static readonly JsonWebKey ActivationKey = new JsonWebKey
        {
            Kty = "RSA",
            E = "AQAB",
            N = "0wr-EnoaC8b6Se-NMMIr7WA_JI0iroD3EcePLkBsljOBrSkSIA6VH0NjAuFhUYYsqAGzbHIeJ8wtOXQhdWfjwHrgzyLk94avZMxEyFI3TpbgC6trQfsUNnDLPl12wzb1JyQ4jQxBn8LekVOMjTuKeQhcv3Fhy-8PJ5IZ2IHy6Rfs5YbdwhQyiD0SOBuumcyY18otvEP7AA2uBufNapCS9buq1bBwqheKQ1snMt7fL7Q7l7ZTpsOVHpLqdLmIX7_-YUaW70rcYKehtBEXVVDKjM75PBIjEkR5Ru3AvA5Abkjmy5WuNYOYMaZlo02izZ7VOfYoU1rNudklPbHKiVgS1w"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly JObject state;

        /// <summary>
        /// The folder keeps state.json (accounts, licenciés' website passwords, free-game counts,
        /// ratings, matches, the mails it would send) and the files it publishes:
        /// licencies.db and installers named classijeu_&lt;pt&gt;_&lt;version&gt;_&lt;build&gt;.&lt;ext&gt;.
        /// </summary>
        public Server(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            state = File.Exists(StateFile) ? JObject.Parse(File.ReadAllText(StateFile)) : new JObject();
        }

        private string StateFile => Path.Combine(folder, "state.json");

        private string LicensedPlayersFile => Path.Combine(folder, "licencies.db");

        public void Start(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public void Stop() => listener.Close();

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var fields = HttpUtility.ParseQueryString(request.Url.Query);
            if (request.HasEntityBody)
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                fields.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            var path = request.Url.AbsolutePath;
            byte[] body = null;
            if (path == "/")
            {
                body = Encoding.UTF8.GetBytes("API web de substitution");
            }
            else if (path.StartsWith("/fichiers/") && File.Exists(Path.Combine(folder, Path.GetFileName(path))))
            {
                body = File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(path)));
            }
            else
            {
                JObject answer;
                lock (state)
                {
                    try
                    {
                        answer = Dispatch(path, fields, request.Headers["Authorization"], request.Url.GetLeftPart(UriPartial.Authority) + "/");
                    }
                    catch (Exception e)
                    {
                        answer = Error(e is Refusal ? e.Message : "Requête invalide : " + e.Message);
                    }
                    // Written beside it and moved in place, so a reader never sees a half-written file.
                    File.WriteAllText(StateFile + ".new", state.ToString());
                    File.Move(StateFile + ".new", StateFile, true);
                }
                if (answer != null)
                {
                    response.ContentType = "application/json; charset=utf-8";
                    body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                }
            }
            Console.WriteLine($"{request.HttpMethod} {path} {fields["action"]} -> {(body == null ? "404" : "200")}");
            response.StatusCode = body == null ? 404 : 200;
            body ??= Array.Empty<byte>();
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private JObject Dispatch(string path, NameValueCollection f, string authorization, string baseUrl)
        {
            switch (path)
            {
                case "/api/classique/classijeu.serveur.php":
                    return Backup(f);
                case "/api/classique/classijeu.client.php":
                    return Account(f);
                case "/api/mafiche/mdp.verifier.php":
                    return VerifyPassword(f, authorization);
                case "/api/duplitop/versions.php":
                    return Versions(f, baseUrl);
                case "/api/duplitop/duplimaj.php":
                    return LicensedPlayersUpdate(f, baseUrl);
                case "/api/duplitop/activer.cle.php":
                case "/api/duplitop/desactiver.cle.php":
                    return Error("Ce serveur n'active, ne prolonge ni ne désactive aucune clé.");
                default:
                    return null;
            }
        }

        private JObject Account(NameValueCollection f)
        {
            var accounts = Table("comptes");
            var action = Need(f, "action");
            switch (action)
            {
                case "creer_compte":
                {
                    var email = Need(f, "email");
                    var password = Need(f, "mdp");
                    var lastName = Need(f, "nom");
                    var firstName = Need(f, "prenom");
                    var country = Need(f, "pays");
                    if (AccountByEmail(email) != null) throw new Refusal("Un compte existe déjà avec cette adresse email.");
                    var stem = new string((firstName.Substring(0, 1) + lastName).Normalize(NormalizationForm.FormD).Where(char.IsAsciiLetter).ToArray()).ToLowerInvariant();
                    var login = stem.Length == 0 ? "joueur" : stem;
                    for (var n = 2; accounts[login] != null; n++) login = (stem.Length == 0 ? "joueur" : stem) + n;
                    accounts[login] = new JObject
                    {
                        ["email"] = email, ["mdp"] = Hash(password), ["nom"] = lastName, ["prenom"] = firstName,
                        ["civilite"] = f["civilite"] ?? "", ["pays"] = country
                    };
                    MailIdentifier(accounts.Property(login));
                    return Ok();
                }
                case "renvoyer_automail_creation_compte":
                    MailIdentifier(AccountByEmail(Need(f, "email")) ?? throw new Refusal("Aucun compte n'est associé à cette adresse email."));
                    return Ok();
                case "reinitialiser_mdp_compte":
                {
                    var account = AccountByEmail(Need(f, "email")) ?? throw new Refusal("Aucun compte n'est associé à cette adresse email.");
                    Mail((string)account.Value["email"], "Réinitialisation de votre mot de passe", $"Votre identifiant : {account.Name}");
                    return Ok();
                }
                case "connexion":
                {
                    var isLicencie = f["licence"] != null;
                    var account = isLicencie ? Table("licencies")[Need(f, "licence")] : accounts[Need(f, "login")];
                    if (account == null) throw new Refusal(isLicencie ? "Aucun mot de passe n'est enregistré pour cette licence." : "Identifiant inconnu.");
                    if ((string)account["mdp"] != Hash(Need(f, "mdp"))) throw new Refusal("Mot de passe incorrect.");
                    return isLicencie ? Ok() : Ok(new JObject { ["prenom"] = account["prenom"], ["nom"] = account["nom"], ["civilite"] = account["civilite"] });
                }
                case "deconnexion":
                    _ = accounts[Need(f, "login")] ?? throw new Refusal("Identifiant inconnu.");
                    return Ok();
                case "matchs_gratuits":
                {
                    // The count of a device only rises: a reinstalled app gets no free games back.
                    var devices = Table("appareils");
                    var device = Need(f, "id_appareil");
                    var count = Math.Max((int?)devices[device] ?? 0, f["nb_matchs_joues"] == null ? 0 : Number(f, "nb_matchs_joues"));
                    devices[device] = count;
                    return Ok(new JObject { ["nb_matchs_joues"] = count.ToString() });
                }
                case "testeur":
                    return Ok();
                default:
                    throw new Refusal($"Action inconnue : {action}.");
            }
        }

        /// <summary>
        /// mdp.verifier.php: the licence must be the one in a current token signed by the
        /// activation server, and the password the one kept for that licence in state.json
        /// ("licencies": {"&lt;licence&gt;": {"mdp": "&lt;SHA-256 hex&gt;"}}).
        /// </summary>
        private JObject VerifyPassword(NameValueCollection f, string authorization)
        {
            var licence = Need(f, "licence");
            var password = Need(f, "mdp");
            string tokenLicence = null;
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(authorization?.Replace("Bearer ", ""),
                    new TokenValidationParameters { IssuerSigningKey = ActivationKey, ValidateAudience = false, ValidateIssuer = false }, out var token);
                tokenLicence = (string)JObject.Parse(((JwtSecurityToken)token).Claims.Single(c => c.Type == "data").Value)["licence"];
            }
            catch (Exception)
            {
                // An absent, forged, expired or unreadable token leaves no licence.
            }
            if (tokenLicence != licence) throw new Refusal("Le jeton est invalide.");
            var player = Table("licencies")[licence];
            if (player == null || (string)player["mdp"] != Hash(password)) throw new Refusal("Mot de passe incorrect.");
            return Ok();
        }

        /// <summary>
        /// versions.php: the highest build published in the folder for the platform when it is
        /// newer than the sender's, else the sender's own version and build.
        /// </summary>
        private JObject Versions(NameValueCollection f, string baseUrl)
        {
            var platform = Need(f, "pt");
            var sent = Regex.Match(Need(f, "vcj"), @"^(.+) \(build (\d+)\)$");
            if (!sent.Success) throw new Refusal($"Version invalide : {f["vcj"]}.");
            var details = new JObject { ["version"] = sent.Groups[1].Value, ["build"] = sent.Groups[2].Value };
            foreach (var file in Directory.GetFiles(folder, $"classijeu_{platform}_*.*"))
            {
                var parts = Path.GetFileNameWithoutExtension(file).Split('_');
                if (parts.Length == 4 && int.TryParse(parts[3], out var build) && build > (int)details["build"])
                {
                    details = Published(file, baseUrl);
                    details.AddFirst(new JProperty("build", build.ToString()));
                    details.AddFirst(new JProperty("version", parts[2]));
                }
            }
            return Ok(new JObject { [platform] = new JObject { ["classijeu"] = details } });
        }

        /// <summary>duplimaj.php: the published licencies.db when its MD5 differs from the sender's.</summary>
        private JObject LicensedPlayersUpdate(NameValueCollection f, string baseUrl)
        {
            var action = Need(f, "action");
            if (action != "verifier") throw new Refusal($"Action inconnue : {action}.");
            var md5 = Need(f, "md5_licencies");
            if (!File.Exists(LicensedPlayersFile) || string.Equals(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(LicensedPlayersFile))), md5, StringComparison.OrdinalIgnoreCase))
            {
                return Ok();
            }
            return Ok(new JObject { ["maj_dispo"] = new JObject { ["base_licencies"] = Published(LicensedPlayersFile, baseUrl) } });
        }

        private static JObject Published(string file, string baseUrl) => new JObject
        {
            ["date"] = File.GetLastWriteTime(file).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["poids"] = new FileInfo(file).Length,
            ["url"] = baseUrl + "fichiers/" + Path.GetFileName(file)
        };

        /// <summary>First and last name: an account's, a licencié's from the published licencies.db, else "Joueur" and the id.</summary>
        private string[] Names(JObject player)
        {
            var account = player["login"] == null ? null : Table("comptes")[(string)player["login"]];
            if (account != null) return new[] { (string)account["prenom"], (string)account["nom"] };
            if (player["licence"] != null && File.Exists(LicensedPlayersFile))
            {
                using var connection = new SqliteConnection($"Data Source={LicensedPlayersFile};Mode=ReadOnly;Pooling=False");
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT prenom, nom FROM licencies WHERE licence = $licence LIMIT 1";
                command.Parameters.AddWithValue("$licence", (string)player["licence"]);
                using var reader = command.ExecuteReader();
                if (reader.Read()) return new[] { reader.GetString(0), reader.GetString(1) };
            }
            return new[] { "Joueur", Id(player) };
        }

        private JProperty AccountByEmail(string email) =>
            Table("comptes").Properties().FirstOrDefault(p => string.Equals((string)p.Value["email"], email.Trim(), StringComparison.OrdinalIgnoreCase));

        private void MailIdentifier(JProperty account) =>
            Mail((string)account.Value["email"], "Votre compte ClassiJeu", $"Votre identifiant : {account.Name}");

        /// <summary>No mail leaves this machine: it is printed and kept in state.json under "mails".</summary>
        private void Mail(string to, string subject, string text)
        {
            ((JArray)(state["mails"] ??= new JArray())).Add(new JObject { ["a"] = to, ["objet"] = subject, ["texte"] = text, ["date"] = DateTime.Now });
            Console.WriteLine($"[mail à {to}] {subject} : {text}");
        }

        private JObject Table(string name) => (JObject)(state[name] ??= new JObject());

        private static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();

        private static string Need(NameValueCollection f, string name) =>
            string.IsNullOrEmpty(f[name]) ? throw new Refusal($"Paramètre manquant : {name}.") : f[name];

        private static int Number(NameValueCollection f, string name) =>
            int.TryParse(Need(f, name), out var value) ? value : throw new Refusal($"Paramètre invalide : {name}.");

        private static JObject Ok(JObject fields = null)
        {
            fields ??= new JObject();
            fields.AddFirst(new JProperty("ok", "true"));
            return fields;
        }

        private static JObject Error(string message) => new JObject { ["ok"] = "false", ["erreur"] = message };
    }
}
