/*
 * Holds the mutable state of one production run identified by a token. This covers the card
 * automate in use, cancellation and pause control, and the credential being processed. It also
 * holds the allocation and completion strategies, a queue of pending credential data, and workers
 * with their token expiry times per key. The constructor defaults the automate to a human-operated
 * one and ties pausing to the run-wide cancellation source. CreateCredentialContext asks the
 * current automate for a fresh context for each credential.
 */
using Mitevan.CredentialProvisioning.CardAutomate;
using Mitevan.CredentialProvisioning.CardAutomate.Human;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Client.Data
{
    public class ProductionContext
    {
        public ProductionContext(string token)
        {
            this.ProductionToken = token;

            // Automate is settable, so this default can be replaced, and CreateCredentialContext
            // uses whichever automate is set when it is called.
            Automate = new HumanCardAutomate();

            Cancel = new ProductionCancellation();
            // Cancel must be created first because its run-wide token is passed to the pause
            // source.
            Pause = new PauseTokenSource(Cancel.ProductionToken.Token);

            Workers = new Dictionary<string, Worker.API.Worker>();
            WorkerTokenExpirations = new Dictionary<string, DateTime>();
        }

        // -- Properties
        public string ProductionToken { get; private set; }
        public CardAutomate.CardAutomate Automate { get; set; }

        public ProductionCancellation Cancel { get; private set; }
        public PauseTokenSource Pause { get; private set; }

        public CredentialContext CurrentCredential { get; set; }

        public Guid? NextCredentialId { get; set; }
        public CredentialAllocationStrategy? AllocationStrategy { get; set; }

        public CompletionStrategy? CompletionStrategy { get; set; }
        public Queue<IDictionary<string, object>> Credentials { get; set; }
        public IDictionary<string, Worker.API.Worker> Workers { get; private set; }
        public IDictionary<string, DateTime> WorkerTokenExpirations { get; private set; }

        public bool CacheSynchronized { get; set; } = false;

        // -- Methods
        public async Task<CredentialContext> CreateCredentialContext(Guid credId)
        {
            var ctx = new CredentialContext(credId);
            ctx.AutomateContext = await Automate.CreateContext();

            return ctx;
        }

        // -- Sub-classes
        public class ProductionCancellation
        {
            /// <summary>
            /// Only the run-wide source is created here. The per-credential and per-fragment
            /// sources stay null until assigned.
            /// </summary>
            public ProductionCancellation()
            {
                ProductionToken = new CancellationTokenSource();
            }

            public CancellationTokenSource ProductionToken { get; private set; }
            public CancellationTokenSource Credential { get; set; }
            public CancellationTokenSource CredentialFragment { get; set; }
        }

        public class CredentialContext
        {
            /// <summary>
            /// Code outside this assembly obtains instances through CreateCredentialContext, which
            /// also attaches the automate context.
            /// </summary>
            internal CredentialContext(Guid credentialId)
            {
                this.Id = credentialId;
            }

            public Guid Id { get; private set; }
            public ClientWorkerCredential WorkerCredential { get; set; }
            public CardAutomateContext AutomateContext { get; internal set; }

            public bool Completed { get; set; }
        }
    }
}
