/*
 * Builds a game from deck identifiers, or from the four default decks when none are given. It
 * wraps the game controller with lookups by identifier and runners that exhaust coroutines
 * synchronously. Tests reach the protected CardController helpers through Helper, a controller
 * bound to The Naturalist's character card. A new Helper is made on every access, so none carries
 * state between calls. Answer replaces GC.AnswerDecision, so only one answer rule is in force at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

// A game set up as the example sets one up, with short ways to reach its cards and run it.
public class TestGame
{
    public readonly Game Game;
    public readonly GameController GC;

    public TestGame(params string[] decks)
    {
        Game = new Game(decks.Length > 0 ? decks : new[] { "StandInVillain", "TheNaturalist", "TheSentinels", "TheCelestialTribunal" });
        GC = new GameController(Game);
    }

    public Journal Journal => Game.Journal;
    /// <summary>
    /// When several cards share an identifier the first match is used, and when none matches First
    /// throws.
    /// </summary>
    public Card Card(string identifier) => GC.FindCardsWhere(c => c.Identifier == identifier).First();
    public TurnTaker TT(string identifier) => Game.TurnTakers.First(tt => tt.Identifier == identifier);
    public HeroTurnTaker Hero(string identifier) => TT(identifier).ToHero();
    public Card Villain => Card("StandInVillainCharacter");
    public Card Naturalist => Card("TheNaturalistCharacter");
    public TurnTaker Env => TT("TheCelestialTribunal");
    /// <summary>
    /// Each access builds a new controller, so tests can read it freely without sharing state.
    /// </summary>
    public Helper Helper => new Helper(Naturalist, GC.FindTurnTakerController(Naturalist.Owner));
    public void Run(IEnumerator coroutine) => GC.ExhaustCoroutine(coroutine);

    public void RunTo(string turnTaker, Phase phase)
    {
        // The do-while runs at least one phase, so asking for the phase already active runs a full
        // cycle until it comes round again rather than returning at once.
        do GC.RunPhase(); while (!(Game.ActiveTurnPhase.TurnTaker.Identifier == turnTaker && Game.ActiveTurnPhase.Phase == phase));
    }
    /// <summary>
    /// Every test hit comes from the villain character card as melee damage.
    /// </summary>
    public void Damage(Card target, int amount) => Helper.Deal(Villain, target, amount);

    public Card Play(string identifier, bool putIntoPlay = false)
    {
        Card card = Card(identifier);
        // The card is played by its owner's controller from wherever it currently lies.
        Run(GC.PlayCard(GC.FindTurnTakerController(card.Owner), card, putIntoPlay));
        return card;
    }

    public Card[] ToHand(string hero, params string[] identifiers) =>
        identifiers.Select(id => { Card card = Card(id); Hero(hero).Hand.AddCard(card); return card; }).ToArray();

    /// <summary>
    /// The rule answers only decisions of type T and leaves decisions of any other type untouched.
    /// </summary>
    public void Answer<T>(Action<T> answer) where T : IDecision => GC.AnswerDecision = d => { if (d is T t) answer(t); };
}

// Calls the protected card helpers from a card controller, as a deck's card would.
public class Helper(Card card, TurnTakerController turnTakerController) : CardController(card, turnTakerController)
{
    void Run(IEnumerator coroutine) => GameController.ExhaustCoroutine(coroutine);
    public void PlayAll(Location from, LinqCardCriteria criteria, bool putIntoPlay = true, int? number = null, bool fixedList = false) => Run(PlayCardsFromLocation(from, criteria, putIntoPlay, true, number, fixedList));
    public void PlayOne(Location from, string identifier) => Run(PlayCardFromLocation(from, identifier, false));
    public void PlayFromEach(IEnumerable<Location> from, string identifier) => Run(PlayCardFromLocations(from, identifier, false));
    public void SetFlag(string key, bool value) => Journal.RecordCardProperties(Card, key, value);
    public bool[] Flags(string key) => new[] { HasBeenSetToTrueThisTurn(key), HasBeenSetToTrueThisRound(key), HasBeenSetToTrueThisGame(key) };
    public void EachDiscards(int min, int? max) => Run(EachPlayerDiscardsCards(min, max));
    public void EachShufflesTrash() => Run(EachPlayerShufflesTheirTrashIntoTheirDeck(DecisionMaker));
    public void EachDiscardsSpecific(LinqCardCriteria criteria) => Run(EachPlayerDiscardsSpecificCards(DecisionMaker, criteria));
    /// <summary>
    /// Each player moves between one and one matching card from hand to trash.
    /// </summary>
    public void EachMovesFromHandToTrash(LinqCardCriteria criteria) => Run(EachPlayerMovesCards(1, 1, SelectionType.MoveCard, criteria, h => h.Hand, h => new[] { new MoveCardDestination(h.Trash) }));
    /// <summary>
    /// The turn-taker criteria accept every turn taker.
    /// </summary>
    public void EachDestroys(LinqCardCriteria criteria) => Run(EachPlayerDestroysTheirCards(new LinqTurnTakerCriteria(tt => true), criteria));
    public void RevealTop(Location deck) => Run(RevealTopCard_PutItBackOrDiscardIt(DecisionMaker, deck));
    public void RevealEachTop(LinqCardCriteria autoDiscard) => Run(RevealTopCardOfEachDeck_ReplaceOrDiscardIt(DecisionMaker, null, autoDiscard, true));
    /// <summary>
    /// The target predicate matches only the given card, so the damage goes to that one target.
    /// </summary>
    public void Deal(Card source, Card target, int amount) => Run(DealDamage(source, c => c == target, amount, DamageType.Melee));
    public void Destroy(Card card) => Run(DestroyCard(card));
    public void Give(StatusEffect effect) => Run(AddStatusEffect(effect));
}
