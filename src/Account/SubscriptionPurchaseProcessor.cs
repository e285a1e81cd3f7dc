/*
 * Validates a store subscription purchase through a server callback, then confirms it with the
 * store, folding every outcome into a SubscriptionPurchaseResult. ProcessAsync first rejects
 * purchases bound to another account. It then shares one in-flight task per identifier and
 * subscription id, so concurrent calls run validation and confirmation once. CompleteAsync runs
 * ValidateAndConfirmAsync, turns any exception into a pending result, and removes the in-flight
 * entry before publishing the result. The isCurrentAccount callback is checked around each await,
 * so a switch of account during them is reported as AccountChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils;

namespace Account
{
    public sealed class SubscriptionPurchaseResult
    {
        public string Identifier { get; }
        public SubscriptionPurchaseStatus Status { get; }
        public SubscriptionState State { get; }
        public string Error { get; }
        public bool IsUserRequested { get; internal set; }
        /// <summary>
        /// True for ACTIVE or NOT_ACTIVE_YET whatever the Status. A ConfirmationPending result
        /// therefore still carries a validated entitlement, while PendingValidation and
        /// AccountChanged results, built with NONE, do not.
        /// </summary>
        public bool HasValidatedEntitlement => State == SubscriptionState.ACTIVE || State == SubscriptionState.NOT_ACTIVE_YET;

        public SubscriptionPurchaseResult(string identifier, SubscriptionPurchaseStatus status,
            string error = null, SubscriptionState state = SubscriptionState.NONE)
        {
            Identifier = identifier;
            Status = status;
            Error = error;
            State = state;
        }
    }

    public sealed class SubscriptionValidationResult
    {
        public string Error { get; }
        public SubscriptionState State { get; }

        public SubscriptionValidationResult(string error, SubscriptionState state)
        {
            Error = error;
            State = state;
        }
    }

    /// <summary>
    /// Coordonne la validation serveur et la confirmation boutique. Les tentatives concurrentes
    /// pour un même compte/produit partagent la même tâche afin d'éviter une double confirmation.
    /// </summary>
    public sealed class SubscriptionPurchaseProcessor
    {
        private readonly Func<string, string, string, Task<SubscriptionValidationResult>> validate;
        /// <summary>
        /// Pending result tasks keyed by identifier and subscription id, guarded by locking the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Task<SubscriptionPurchaseResult>> inFlight = new Dictionary<string, Task<SubscriptionPurchaseResult>>();

        public SubscriptionPurchaseProcessor(Func<string, string, string,
            Task<SubscriptionValidationResult>> validate)
        {
            this.validate = validate;
        }

        public Task<SubscriptionPurchaseResult> ProcessAsync(ISubscriptionPurchase purchase,
            string storeAccountHash, string identifier, string password, Func<bool> isCurrentAccount,
            Func<Task> confirmPurchase)
        {
            if (!purchase.BelongsTo(identifier, storeAccountHash))
            {
                return Task.FromResult(new SubscriptionPurchaseResult(identifier, SubscriptionPurchaseStatus.AccountChanged,
                    "Cet achat est associé à un autre compte ClassiJeu. Reconnectez-vous au compte utilisé lors de l'achat.",
                    SubscriptionState.NONE));
            }

            string key = identifier + "\n" + purchase.SubscriptionId;
            lock (inFlight)
            {
                if (inFlight.TryGetValue(key, out var existing))
                {
                    return existing;
                }

                var completion = new TaskCompletionSource<SubscriptionPurchaseResult>();
                // The entry is added before CompleteAsync starts. If that call finished
                // synchronously, its removal would otherwise run first, leaving a stale completed
                // entry that every later call would return.
                inFlight.Add(key, completion.Task);
                // Started without awaiting. CompleteAsync catches exceptions from validation and
                // confirmation, and its outcome reaches callers through completion.
                _ = CompleteAsync(key, completion, purchase, identifier, password, isCurrentAccount, confirmPurchase);
                return completion.Task;
            }
        }

        private async Task CompleteAsync(string key, TaskCompletionSource<SubscriptionPurchaseResult> completion,
            ISubscriptionPurchase purchase, string identifier, string password, Func<bool> isCurrentAccount,
            Func<Task> confirmPurchase)
        {
            SubscriptionPurchaseResult result;
            try
            {
                result = await ValidateAndConfirmAsync(purchase, identifier, password,
                    isCurrentAccount, confirmPurchase);
            }
            catch (Exception)
            {
                result = new SubscriptionPurchaseResult(identifier, SubscriptionPurchaseStatus.PendingValidation,
                    "La validation de l'abonnement n'a pas abouti. Réessayez depuis « Restaurer mon abonnement ».",
                    SubscriptionState.NONE);
            }
            finally
            {
                // Removal happens before TrySetResult, so a caller woken by the result who retries
                // gets a fresh attempt instead of the finished task.
                lock (inFlight) inFlight.Remove(key);
            }

            completion.TrySetResult(result);
        }

        private async Task<SubscriptionPurchaseResult> ValidateAndConfirmAsync(ISubscriptionPurchase purchase,
            string identifier, string password, Func<bool> isCurrentAccount, Func<Task> confirmPurchase)
        {
            // Account checks bracket the server call. One runs before, to avoid validating for a
            // user who already switched; the other runs after, because the user may switch while
            // the call runs.
            if (!isCurrentAccount()) return AccountChanged(identifier);
            var validated = await validate(identifier, password, purchase.SubscriptionId);
            if (!isCurrentAccount()) return AccountChanged(identifier);

            // Any error, or a state other than ACTIVE or NOT_ACTIVE_YET such as EXPIRED, reports
            // PendingValidation without confirming with the store.
            if (validated.Error != null || (validated.State != SubscriptionState.ACTIVE
                    && validated.State != SubscriptionState.NOT_ACTIVE_YET))
            {
                return new SubscriptionPurchaseResult(identifier, SubscriptionPurchaseStatus.PendingValidation,
                    validated.Error ?? "Le serveur RenneTo n'a pas confirmé de droits valides pour cet abonnement.",
                    SubscriptionState.NONE);
            }

            if (confirmPurchase != null)
            {
                // A confirmation failure after successful validation keeps the validated state.
                // The result is then ConfirmationPending, with entitlement, rather than a failure.
                try { await confirmPurchase(); }
                catch (Exception)
                {
                    if (!isCurrentAccount()) return AccountChanged(identifier);
                    return new SubscriptionPurchaseResult(identifier, SubscriptionPurchaseStatus.ConfirmationPending,
                        "Votre abonnement est validé. La confirmation auprès de la boutique sera reprise automatiquement.",
                        validated.State);
                }
            }

            if (!isCurrentAccount()) return AccountChanged(identifier);
            // Example: validation returns NOT_ACTIVE_YET and confirmation succeeds, giving status
            // NotActiveYet with state NOT_ACTIVE_YET.
            return new SubscriptionPurchaseResult(identifier,
                validated.State == SubscriptionState.ACTIVE
                    ? SubscriptionPurchaseStatus.Active : SubscriptionPurchaseStatus.NotActiveYet,
                state: validated.State);
        }

        private static SubscriptionPurchaseResult AccountChanged(string identifier)
        {
            return new SubscriptionPurchaseResult(identifier, SubscriptionPurchaseStatus.AccountChanged,
                "Reconnectez-vous au compte ClassiJeu utilisé lors de l'achat pour terminer sa validation.",
                SubscriptionState.NONE);
        }
    }
}
