/*
 * Checks the card helpers that every card controller inherits, called through TestGame.Helper in a
 * fresh default game for each test. Each test moves named cards into hands, trashes or play, calls
 * one Helper wrapper that runs the helper's coroutine to completion, and then checks card
 * locations, journal entries or the text sent to GC.Messages. Answers to decisions are set with
 * Answer before the call that asks for them. The shared Ongoing criteria match any card that is
 * neither a one-shot nor a character card, so several tests reuse one filter.
 */
using System.Linq;
using Handelabra.Sentinels.Engine.Model;
using Xunit;

public class HelperTests
{
    static readonly LinqCardCriteria Ongoing = new LinqCardCriteria(c => !c.IsOneShot && !c.IsCharacter, "ongoing");

    [Fact]
    public void PlayCardsFromLocationPlaysEveryMatchingCard()
    {
        var g = new TestGame();
        var cards = g.ToHand("TheNaturalist", "TheNimbleGazelle", "ResilientHide", "PrimalCharge");
        g.Helper.PlayAll(g.Hero("TheNaturalist").Hand, Ongoing);
        // PrimalCharge, the third card, is a one-shot that Ongoing rejects, so it stays in the
        // hand while the other two go into play.
        Assert.True(cards[0].IsInPlay && cards[1].IsInPlay && cards[2].IsInHand);
        Assert.Contains("The Naturalist takes all of the ongoing cards from The Naturalist's hand and puts them into play!", g.GC.Messages);
    }

    [Fact]
    public void PlayCardsFromLocationKeepsToTheNumberAsked()
    {
        var g = new TestGame();
        var hand = g.Hero("TheNaturalist").Hand;
        var cards = g.ToHand("TheNaturalist", "TheNimbleGazelle", "ResilientHide");
        // With fixedList true and number 1 a single card is chosen, and taking the last choice is
        // expected to pick ResilientHide rather than TheNimbleGazelle.
        g.Answer<SelectCardDecision>(d => d.SelectedCard = d.Choices.Last());
        g.Helper.PlayAll(hand, Ongoing, true, 1, true);
        Assert.Equal(new[] { false, true }, cards.Select(c => c.IsInPlay));
        Assert.Contains("The Naturalist takes 1 ongoing card from The Naturalist's hand and puts them into play!", g.GC.Messages);

        g.ToHand("TheNaturalist", "NaturalBornVigor");
        // Asking for 5 when only two matching cards remain empties the hand, and the message
        // changes to "all of the available". Passing putIntoPlay false changes the wording from
        // "puts them into play" to "plays them".
        g.Helper.PlayAll(hand, Ongoing, false, 5);
        Assert.Empty(hand.Cards);
        Assert.Contains("The Naturalist takes all of the available ongoing cards from The Naturalist's hand and plays them!", g.GC.Messages);

        g.ToHand("TheNaturalist", "IndomitableForce");
        // With one matching card, number 1 and fixedList true, the final message is only the
        // card's own "is played" line.
        g.Helper.PlayAll(hand, Ongoing, false, 1, true);
        Assert.Equal("Indomitable Force is played.", g.GC.Messages.Last());
    }

    [Fact]
    public void PlayCardsFromLocationWithNothingToPlaySaysSo()
    {
        var g = new TestGame();
        // Nothing in the environment deck matches, so the helper sends exactly one message that
        // names both the criteria and the location.
        g.Helper.PlayAll(g.Env.Deck, new LinqCardCriteria(c => c.IsMinion, "minion"), false);
        Assert.Equal("There are no minion cards in The Celestial Tribunal's deck to play.", g.GC.Messages.Single());
    }

    [Fact]
    public void PlayCardFromLocationPlaysTheCardOrSaysWhereItIsNot()
    {
        var g = new TestGame();
        var deck = g.Hero("TheNaturalist").Deck;
        // PrimalCharge is a one-shot, so after it is played from the deck it ends in the trash.
        g.Helper.PlayOne(deck, "PrimalCharge");
        Assert.True(g.Card("PrimalCharge").IsInTrash);
        Assert.Equal("The Naturalist plays Primal Charge from The Naturalist's deck...", g.GC.Messages[0]);
        // The card is no longer in the deck, so this call sends "not found". The check below still
        // expects that message to be last after the NoSuchCard call.
        g.Helper.PlayOne(deck, "PrimalCharge");
        g.Helper.PlayOne(deck, "NoSuchCard");
        Assert.Equal("Primal Charge was not found in The Naturalist's deck.", g.GC.Messages.Last());

        var hand = g.Hero("TheNaturalist").Hand;
        g.ToHand("TheNaturalist", "TheNimbleGazelle");
        // The search covers the deck and then the hand, and the card is found in the hand.
        g.Helper.PlayFromEach(new[] { deck, hand }, "TheNimbleGazelle");
        Assert.True(g.Card("TheNimbleGazelle").IsInPlay);
        g.Helper.PlayFromEach(new[] { deck, hand }, "TheNimbleGazelle");
        Assert.Equal("The Nimble Gazelle is already in play.", g.GC.Messages.Last());
        // When no listed location holds the card, the message names every searched location,
        // joined with "and".
        g.Helper.PlayFromEach(new[] { deck, hand }, "PrimalCharge");
        Assert.Equal("The Naturalist could not find Primal Charge in The Naturalist's deck and The Naturalist's hand.", g.GC.Messages.Last());
    }

    [Fact]
    public void FlagsHoldForTheTurnRoundAndGameTheyWereSetIn()
    {
        var g = new TestGame();
        g.RunTo("TheNaturalist", Phase.Start);
        g.Helper.SetFlag("charged", true);
        g.Helper.SetFlag("charged", false);
        g.Helper.SetFlag("rested", false);
        // Setting "charged" back to false does not undo the earlier true, because each check asks
        // whether the key was set to true within the window. "rested" was only ever set to false,
        // so it reads false in all three windows.
        Assert.Equal(new[] { true, true, true }, g.Helper.Flags("charged"));
        Assert.Equal(new[] { false, false, false }, g.Helper.Flags("rested"));
        g.RunTo("TheSentinels", Phase.Start);
        // The Sentinels' start begins a new turn in the same round, so only the turn window drops.
        Assert.Equal(new[] { false, true, true }, g.Helper.Flags("charged"));
        g.RunTo("TheNaturalist", Phase.Start);
        // Returning to The Naturalist passes the villain's start into a new round, so only the
        // game window still reads true.
        Assert.Equal(new[] { false, false, true }, g.Helper.Flags("charged"));
    }

    [Fact]
    public void EachPlayerDiscardsCards()
    {
        var g = new TestGame();
        g.ToHand("TheNaturalist", "TheNimbleGazelle", "ResilientHide");
        g.ToHand("TheSentinels", "TheSentinelsStandInOngoing");
        // With min and max both 1, The Naturalist goes from two cards to one and The Sentinels
        // from one to none, which gives two discard entries.
        g.Helper.EachDiscards(1, 1);
        Assert.Single(g.Hero("TheNaturalist").Hand.Cards);
        Assert.Empty(g.Hero("TheSentinels").Hand.Cards);
        Assert.Equal(2, g.Journal.DiscardCardEntries().Count());
    }

    [Fact]
    public void EachPlayerShufflesTheirTrashIntoTheirDeck()
    {
        var g = new TestGame();
        Card charge = g.Card("PrimalCharge"), ongoing = g.Card("TheSentinelsStandInOngoing");
        g.Hero("TheNaturalist").Trash.AddCard(charge);
        g.Hero("TheSentinels").Trash.AddCard(ongoing);
        g.Helper.EachShufflesTrash();
        Assert.True(charge.Location.IsDeck && ongoing.Location.IsDeck);
    }

    [Fact]
    public void EachPlayerDiscardsSpecificCardsOrSaysNoHandHoldsOne()
    {
        var g = new TestGame();
        var cards = g.ToHand("TheNaturalist", "PrimalCharge", "ThePredatorsEye", "TheNimbleGazelle");
        var oneShots = new LinqCardCriteria(c => c.IsOneShot, "one-shot");
        g.Helper.EachDiscardsSpecific(oneShots);
        // PrimalCharge and ThePredatorsEye are one-shots and go to the trash, while
        // TheNimbleGazelle stays in the hand.
        Assert.Equal(new[] { true, true, false }, cards.Select(c => c.IsInTrash));
        g.Helper.EachDiscardsSpecific(oneShots);
        // Single also shows that the first call, which did discard, sent no message of its own.
        Assert.Equal("There are no one-shot cards in any hero's hand.", g.GC.Messages.Single());
    }

    [Fact]
    public void EachPlayerMovesCards()
    {
        var g = new TestGame();
        var cards = g.ToHand("TheNaturalist", "TheNimbleGazelle", "ResilientHide").Concat(g.ToHand("TheSentinels", "TheSentinelsStandInOngoing")).ToArray();
        g.Helper.EachMovesFromHandToTrash(Ongoing);
        // Each hero moves exactly one matching card. The check expects TheNimbleGazelle, the first
        // of The Naturalist's two cards, to be the one moved.
        Assert.Equal(new[] { true, false, true }, cards.Select(c => c.IsInTrash));
    }

    [Fact]
    public void EachPlayerDestroysTheirCards()
    {
        var g = new TestGame();
        var cards = new[] { "TheNimbleGazelle", "ResilientHide", "TheSentinelsStandInOngoing" }.Select(id => g.Play(id)).ToArray();
        g.Helper.EachDestroys(Ongoing);
        // Both Naturalist cards match Ongoing, yet only TheNimbleGazelle is expected in the trash,
        // along with The Sentinels' card.
        Assert.Equal(new[] { true, false, true }, cards.Select(c => c.IsInTrash));
    }

    [Fact]
    public void RevealTopCardDiscardsItOnYesAndPutsItBackOnNo()
    {
        var g = new TestGame();
        var deck = g.Hero("TheNaturalist").Deck;
        Card first = deck.TopCard;
        // No answer is set, so the revealed card is discarded.
        g.Helper.RevealTop(deck);
        Assert.True(first.IsInTrash);
        Card second = deck.TopCard;
        g.Answer<YesNoDecision>(d => d.Answer = false);
        // Answering no puts the card back on top, and the revealed area ends empty.
        g.Helper.RevealTop(deck);
        Assert.Same(second, deck.TopCard);
        Assert.Empty(g.Hero("TheNaturalist").Revealed.Cards);
    }

    [Fact]
    public void RevealTopCardOfEachDeckDiscardsOnlyWhatMatches()
    {
        var g = new TestGame();
        var tops = g.Game.TurnTakers.Select(tt => tt.Deck.TopCard).ToArray();
        g.Helper.RevealEachTop(new LinqCardCriteria(c => c.IsMinion, "minion"));
        // Only the first turn taker's top card matches minion and is discarded. The other three
        // are replaced, as the next check confirms.
        Assert.Equal(new[] { true, false, false, false }, tops.Select(c => c.IsInTrash));
        Assert.Equal(tops.Skip(1), g.Game.TurnTakers.Skip(1).Select(tt => tt.Deck.TopCard));
        // Every reveal message is credited to The Naturalist, whose card backs the Helper, so
        // there is one message for each of the four decks.
        Assert.Equal(4, g.GC.Messages.Count(m => m.StartsWith("The Naturalist reveals ")));
    }
}
