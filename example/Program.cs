// The start: does the host's part. It sets up a game of the decks named on the command line (in
// turn order: villain, heroes, environment; a default game without them), runs a number of
// rounds (a number on the command line, 3 by default) and prints every message and each
// target's HP, with what each card in play shows, as turns pass. An unknown deck ends it with
// the stand-in's message and exit code 1.
using System;
using System.Linq;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

var decks = args.Where(a => !a.All(char.IsDigit)).ToArray();
int rounds = args.Where(a => a.All(char.IsDigit)).Select(int.Parse).DefaultIfEmpty(3).First();
if (decks.Length == 0)
{
    decks = new[] { "StandInVillain", "TheNaturalist", "TheSentinels", "TheCelestialTribunal" };
}

Game game;
try
{
    game = new Game(decks);
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
var gameController = new GameController(game);
int messagesPrinted = 0;
while (rounds > 0 && !gameController.IsGameOver && !(game.Round == rounds && game.ActiveTurnPhase.Phase == Phase.End && game.ActiveTurnTaker == game.TurnTakers.Last()))
{
    gameController.RunPhase();
    TurnPhase phase = game.ActiveTurnPhase;
    if (phase.Phase == Phase.Start)
    {
        Console.WriteLine("Round " + game.Round + ", " + phase.TurnTaker.Name + "'s turn");
    }
    foreach (string message in gameController.Messages.Skip(messagesPrinted))
    {
        Console.WriteLine("  " + message);
    }
    messagesPrinted = gameController.Messages.Count;
    if (phase.Phase == Phase.End)
    {
        Console.WriteLine("  HP: " + string.Join(", ", gameController.FindCardsWhere(c => c.IsTarget && c.IsInPlay).Select(c => c.Title + " " + c.HitPoints + "/" + c.MaximumHitPoints)));
        foreach (Card card in gameController.FindCardsWhere(c => c.IsInPlay))
        {
            var texts = gameController.FindCardController(card).SpecialStringMaker.GetSpecialStrings().ToList();
            if (texts.Any())
            {
                Console.WriteLine("  " + card.Title + ": " + string.Join(" ", texts));
            }
        }
    }
}
if (gameController.IsGameOver)
{
    Console.WriteLine("Game over: " + gameController.EndingResult);
}
return 0;
