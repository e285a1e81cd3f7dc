/*
 * Checks a Google Play receipt for the annual subscription and ties it to an account. TryParse
 * unwraps the store container and checks the store, product, package and purchase state. It then
 * keeps the purchase token and the receipt's account hash. BelongsTo compares that hash, and
 * optionally one supplied by the store, against GetAccountHash of the identifier.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Account
{
    /// <summary>
    /// Abonnement annuel Google Play : on n'accorde l'accès que si le reçu natif
    /// du SDK Unity IAP confirme le produit, le package Android et l'achat.
    /// </summary>
    public sealed class GoogleSubscriptionReceipt : ISubscriptionPurchase
    {
        public const string ProductId = "annual_subscription";
        public const string PackageName = "fr.renneto.classijeu";
        public const string StoreId = "google";

        public string PurchaseToken { get; private set; }
        public string SubscriptionId => PurchaseToken;
        public string AccountHash { get; private set; }

        /// <summary>
        /// Returns null on success with purchase set, or a French message with purchase left null.
        /// Any exception, such as malformed JSON, yields the generic invalid-receipt message.
        /// </summary>
        public static string TryParse(string receipt, out GoogleSubscriptionReceipt purchase)
        {
            purchase = null;
            try
            {
                var containerReceipt = JObject.Parse(receipt ?? "");
                if ((string)containerReceipt["Store"] != "GooglePlay")
                {
                    return "Le reçu ne provient pas de Google Play.";
                }

                // Payload is a JSON string whose json field is itself another JSON string, so the
                // parses are nested. A missing field becomes an empty string, which fails to parse
                // and reaches the catch.
                var purchaseReceipt = JObject.Parse((string)JObject.Parse((string)containerReceipt["Payload"] ?? "")["json"] ?? "");
                if ((string)purchaseReceipt["productId"] != ProductId
                     || (string)purchaseReceipt["packageName"] != PackageName)
                {
                    return "Le reçu ne correspond pas à l'abonnement ClassiJeu.";
                }

                var purchaseState = purchaseReceipt["purchaseState"];
                // Only an integer state of exactly 0 passes; a missing value or the string "0"
                // does not.
                if (purchaseState == null || purchaseState.Type != JTokenType.Integer || (int)purchaseReceipt["purchaseState"] != 0)
                {
                    return "Le paiement n'est pas encore confirmé par Google Play.";
                }

                // Falls back to the token field when purchaseToken is absent.
                string purchaseToken = (string)purchaseReceipt["purchaseToken"] ?? (string)purchaseReceipt["token"];
                if (string.IsNullOrWhiteSpace(purchaseToken))
                {
                    return "Le reçu Google Play ne contient pas de jeton d'achat.";
                }

                purchase = new GoogleSubscriptionReceipt
                {
                    PurchaseToken = purchaseToken,
                    AccountHash = (string)purchaseReceipt["obfuscatedAccountId"] ?? (string)purchaseReceipt["obfuscatedExternalAccountId"],
                };
                return null;
            }
            catch (Exception)
            {
                return "Le reçu Google Play est invalide.";
            }
        }

        public static string GetAccountHash(string identifier)
        {
            using (var sha256 = SHA256.Create())
            {
                // Trims and lower-cases first, so " ABC " and "abc" hash alike; identifier must
                // not be null. Removing BitConverter's dashes leaves 64 lowercase hex digits.
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes("classijeu:" + identifier.Trim().ToLowerInvariant()));
                return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            }
        }

        public bool BelongsTo(string identifier, string storeAccountHash = null)
        {
            string accountHash = GetAccountHash(identifier);
            // A null or empty hash on either side imposes no check. So a receipt without a hash
            // matches any identifier when no store hash is given.
            return (string.IsNullOrEmpty(AccountHash) || AccountHash == accountHash)
                && (string.IsNullOrEmpty(storeAccountHash) || storeAccountHash == accountHash);
        }
    }
}
