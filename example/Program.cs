// The start: does the host's part. It sets up a game of the decks named on the command line (in
// turn order: villain, heroes, environment; a default game without them), runs a number of
// rounds (a number on the command line, 3 by default) and prints every message and each
// target's HP as turns pass.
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

var game = new Game(decks);
var gameController = new GameController(game);
int messagesPrinted = 0;
while (!gameController.IsGameOver && !(game.Round == rounds && game.ActiveTurnPhase.Phase == Phase.End && game.ActiveTurnTaker == game.TurnTakers.Last()))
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
    }
}
if (gameController.IsGameOver)
{
    Console.WriteLine("Game over: " + gameController.EndingResult);
}
