// Stand-in for the maker's card automate library (not served). A card automate moves a card between
// the stations of a card printer (RFID encoder, print head, ...) for each fragment of a credential.
// No such device exists here: the only automate is the human one, where the operator moves the card
// and the automate does nothing to a device. WinSpool waits on the Windows print spooler.
using System.Printing;

namespace Mitevan.CredentialProvisioning.CardAutomate
{
    /// <summary>Settings of a card automate.</summary>
    public class CardAutomateProperties
    {
    }

    /// <summary>The state of one card while the automate handles it.</summary>
    public class CardAutomateContext
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    /// <summary>Moves one card through a device for the fragments of a credential.</summary>
    public abstract class CardAutomate
    {
        public abstract Task Init();
        public abstract Task UnInit();
        public abstract Task<CardAutomateContext> CreateContext();
        public abstract Task PrepareCard(CardAutomateContext? context);
        /// <summary>Ends the card: ejected when produced, rejected when <paramref name="failed"/>.</summary>
        public abstract Task CompleteCard(CardAutomateContext? context, bool failed);
        public abstract Task MoveCardForFragment(CardAutomateContext? context, string? fragmentType);
        public abstract Task PrepareFragment(CardAutomateContext? context, string? fragmentType);
        public abstract Task CompleteFragment(CardAutomateContext? context, string? fragmentType);
    }

    /// <summary>Creates the automates of one kind, by name.</summary>
    public abstract class CardAutomateFactory
    {
        private static readonly CardAutomateFactory[] _factories = { new Human.HumanCardAutomateFactory() };

        public abstract string Name { get; }

        /// <summary>An automate working with the card printer of the given queue name.</summary>
        public abstract CardAutomate Create(string printerName);

        public static IEnumerable<CardAutomateFactory> GetAll() => _factories;

        public static CardAutomateFactory? Get(string name) => _factories.FirstOrDefault(f => f.Name == name);
    }

    public static class WinSpool
    {
        /// <summary>
        /// Waits until the print queue holds no job, polling every half second (or the given interval).
        /// </summary>
        public static async Task WaitSpoolerEmptyAsync(string queueName, TimeSpan? pollInterval, CancellationToken cancellationToken)
        {
            using var server = new LocalPrintServer();
            using var queue = server.GetPrintQueue(queueName);
            while (true)
            {
                queue.Refresh();
                if (queue.NumberOfJobs == 0) return;
                await Task.Delay(pollInterval ?? TimeSpan.FromMilliseconds(500), cancellationToken);
            }
        }
    }
}

namespace Mitevan.CredentialProvisioning.CardAutomate.Human
{
    /// <summary>The operator moves the card: every step leaves the device alone.</summary>
    public class HumanCardAutomate : CardAutomate
    {
        public override Task Init() => Task.CompletedTask;
        public override Task UnInit() => Task.CompletedTask;
        public override Task<CardAutomateContext> CreateContext() => Task.FromResult(new CardAutomateContext());
        public override Task PrepareCard(CardAutomateContext? context) => Task.CompletedTask;
        public override Task CompleteCard(CardAutomateContext? context, bool failed) => Task.CompletedTask;
        public override Task MoveCardForFragment(CardAutomateContext? context, string? fragmentType) => Task.CompletedTask;
        public override Task PrepareFragment(CardAutomateContext? context, string? fragmentType) => Task.CompletedTask;
        public override Task CompleteFragment(CardAutomateContext? context, string? fragmentType) => Task.CompletedTask;
    }

    public class HumanCardAutomateFactory : CardAutomateFactory
    {
        public override string Name => "Human";
        public override CardAutomate Create(string printerName) => new HumanCardAutomate();
    }
}
