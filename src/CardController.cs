/*
 * Card scripts call these helpers to play cards out of a location, to test boolean card properties
 * recorded in the journal, and to run "each player" actions such as discarding, shuffling trash,
 * moving, destroying and revealing cards. Each helper is a coroutine that builds engine coroutines
 * for messages, plays, moves and selections, and runs them one after another. Depending on
 * UseUnityCoroutines, it either yields them through Unity's scheduler or exhausts them
 * synchronously. Several helpers first narrow the turn takers to active heroes with eligible
 * cards, then give a per-turn-taker action to SelectTurnTakersAndDoAction. The shared state is the
 * game's locations and journal, read through LINQ queries that are often re-run after each step
 * because plays change what a location holds.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Handelabra;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller
{
	public partial class CardController
    {
        // generic method for moving multiple cards
        protected IEnumerator PlayCardsFromLocation(Location location, LinqCardCriteria cardCriteria, bool isPutIntoPlay = true, bool showMessage = true, int? numberOfCards = null, bool useFixedList = false)
        {
            // Get the list of Cards to be play
            var cards = location.Cards.Where(cardCriteria.Criteria).Reverse().ToArray();

            // Display message informing what will happen
            if (cards.Count() == 0)
            {
                // This branch runs when no card in the location passes the criteria. The message
                // is sent even when showMessage is false. The play branches below then find
                // nothing to play, so the method only reports.
                var putIntoPlayOrPlay = isPutIntoPlay ? "put into play" : "play";
                string outputMessage = "There are no " + cardCriteria.GetDescription() + " in " + location.GetFriendlyName() + " to " + putIntoPlayOrPlay + ".";
                IEnumerator coroutine = GameController.SendMessageAction(outputMessage, Priority.High, GetCardSource(), null, false);
                // Under Unity, the nested coroutine is yielded through StartCoroutine so the
                // engine drives it across frames. Otherwise ExhaustCoroutine runs it to completion
                // on the spot, and the single yield return null keeps this method a valid
                // iterator. Every other branch in this class that tests UseUnityCoroutines does
                // the same.
                if (UseUnityCoroutines)
                {
                    yield return GameController.StartCoroutine(coroutine);
                }
                else
                {
                    GameController.ExhaustCoroutine(coroutine);
                    yield return null;
                }

                Log.Debug(outputMessage);
            }
            else if (showMessage)
            {
                // The pronoun follows the number of matching cards found, not numberOfCards. A
                // limit of 1 with three matches therefore still reads "them".
                string pronoun = (cards.Count() == 1) ? "it" : "them";
                var putIntoPlayOrPlay = isPutIntoPlay ? "puts " + pronoun + " into play" : "plays " + pronoun;

                // Worked example with 5 matching cards. A null limit reads "all of the <desc>". A
                // limit of 3 reads "3 <desc for 3>". A limit of 7 exceeds 5, so the text falls
                // back to "all of the available <desc>".
                var numberOfCardsMessage = "all of the " + cardCriteria.GetDescription();
                if (numberOfCards != null)
                {
                    numberOfCardsMessage = numberOfCards + " " + cardCriteria.GetDescription(numberOfCards.Value);
                    if (numberOfCards.Value > cards.Count())
                    {
                        numberOfCardsMessage = "all of the available " + cardCriteria.GetDescription();
                    }
                }

                // The title of the card running this effect starts the sentence, so the message
                // credits that card for the plays.
                string outputMessage = (Card.Title + " takes " + numberOfCardsMessage + " from " + location.GetFriendlyName() + " and " + putIntoPlayOrPlay + "!").TrimExtraSpaces();
                IEnumerator coroutine = GameController.SendMessageAction(outputMessage, Priority.High, GetCardSource(), null, false);
                if (UseUnityCoroutines)
                {
                    yield return GameController.StartCoroutine(coroutine);
                }
                else
                {
                    GameController.ExhaustCoroutine(coroutine);
                    yield return null;
                }

                Log.Debug(outputMessage);
            }

            // If this is only playing the cards that exist at the beginning... (useful for, eg, when infinite recursion could be caused by playing new cards that are added to the list)
            if (useFixedList)
            {
                // ...and there are too many cards...
                if (numberOfCards != null && cards.Count() > numberOfCards)
                {
                    // The predicate tests membership in the array taken at the start. Cards added
                    // to the location during these plays can't be chosen. PlayCards receives
                    // DecisionMaker and exactly numberOfCards.Value, so which snapshot cards get
                    // played is left to that call.
                    IEnumerator coroutine = PlayCards(DecisionMaker, c => cards.Contains(c), false, isPutIntoPlay, numberOfCards.Value, null, false, null, "demon");
                    if (UseUnityCoroutines)
                    {
                        yield return GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        GameController.ExhaustCoroutine(coroutine);
                        yield return null;
                    }
                }
                // ...otherwise, play all of them
                else
                {
                    // Every snapshot card is played in array order, which is the reverse of the
                    // location's order because of the Reverse above; a location holding A, B, C
                    // plays C, B, A. The array is never refreshed, so PlayCard is still called for
                    // a card that has meanwhile left the location.
                    for (int i = 0; i < cards.Count(); i++)
                    {
                        Card card = cards.ElementAt(i);
                        IEnumerator coroutine = GameController.PlayCard(TurnTakerController, card, isPutIntoPlay, cardSource: GetCardSource());
                        if (UseUnityCoroutines)
                        {
                            yield return GameController.StartCoroutine(coroutine);
                        }
                        else
                        {
                            GameController.ExhaustCoroutine(coroutine);
                            yield return null;
                        }
                    }
                }
            }
            // Play each of the cards. We need to loop here because we're modifying the list being iterated over!
            else
            {
                // This counts passes through the loop, not confirmed plays. The counter is
                // incremented after each selection whatever that selection did.
                int numberOfCardsPlayed = 0;
                // The query is lazy. Each Count or Contains call re-reads location.Cards, so it
                // always reflects the current contents.
                var cardsRemaining = location.Cards.Where(c => cardCriteria.Criteria(c));
                // The loop stops when no matching card remains or the limit is reached. A null
                // limit means it keeps going until the location has no matching card. With a limit
                // of 2 and five matches, exactly two selections are made.
                while (cardsRemaining.Count() > 0 && (numberOfCards == null || numberOfCards > numberOfCardsPlayed))
                {
                    // Each pass asks DecisionMaker to pick one card still in the location and
                    // matching. The choice is therefore made against the location as it is at
                    // selection time, not as it was at the start.
                    IEnumerator coroutine = SelectAndPlayCard(DecisionMaker, c => cardsRemaining.Contains(c), false, isPutIntoPlay);
                    if (UseUnityCoroutines)
                    {
                        yield return GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        GameController.ExhaustCoroutine(coroutine);
                        yield return null;
                    }

                    // The count rises even when the selection played nothing, so numberOfCards
                    // caps the number of selections rather than the number of successful plays.
                    numberOfCardsPlayed++;

                    // This rebuilds the query after the play. The predicate passed above captured
                    // cardsRemaining by reference, so each pass filters against the current
                    // contents of the location.
                    cardsRemaining = location.Cards.Where(c => cardCriteria.Criteria(c));
                }
            }
        }

        // generic method for playing a single card
        protected IEnumerator PlayCardFromLocation(Location location, string identifier, bool isPutIntoPlay = true, List<bool> wasCardPlayed = null, bool optional = false, bool showMessageIfFailed = true, bool shuffleAfterwardsIfDeck = true)
        {
            // Get the card to be put into play
            Card card = location.Cards.Where(c => c.Identifier == identifier).FirstOrDefault();

            // Only the first card with this identifier in the location is used. Any other copies
            // there stay where they are.
            if (card != null)
            {
                // Display message informing what will happen
                IEnumerator messageCoroutine = SendMessage(Card.Title + " plays " + card.Title + " from " + location.GetFriendlyName() + "...", Priority.High, null, true);
                // wasCardPlayed and optional are forwarded unchanged to PlayCard. This method
                // never inspects the list itself.
                IEnumerator playCoroutine = PlayCard(card, isPutIntoPlay, wasCardPlayed, optional);
                if (UseUnityCoroutines)
                {
                    // The announcement is run to completion before the play starts, so the message
                    // always precedes the card entering play.
                    yield return GameController.StartCoroutine(messageCoroutine);
                    yield return GameController.StartCoroutine(playCoroutine);
                }
                else
                {
                    GameController.ExhaustCoroutine(messageCoroutine);
                    GameController.ExhaustCoroutine(playCoroutine);
                    yield return null;
                }

                // A shuffle happens only when the card was found in this location and the location
                // is a deck. It does not depend on the play's outcome, because that outcome is
                // never checked here.
                if (location.IsDeck && shuffleAfterwardsIfDeck)
                {
                    IEnumerator coroutine = ShuffleLocation(location);
                    if (UseUnityCoroutines)
                    {
                        yield return GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        GameController.ExhaustCoroutine(coroutine);
                        yield return null;
                    }
                }
            }
            else if (showMessageIfFailed)
            {
                // The whole game is searched only to get the card's title for the message. If no
                // card with this identifier exists anywhere, nothing is reported.
                card = GameController.FindCardsWhere(c => c.Identifier == identifier, true).FirstOrDefault();
                if (card != null)
                {
                    IEnumerator coroutine = SendMessage(card.Title + " was not found in " + location.GetFriendlyName() + ".", Priority.High, null, true);
                    if (UseUnityCoroutines)
                    {
                        yield return GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        GameController.ExhaustCoroutine(coroutine);
                        yield return null;
                    }
                }
            }

        }

        // generic method for playing a card from each of the given locations where it exists
        protected IEnumerator PlayCardFromLocations(IEnumerable<Location> locations, string identifier, bool isPutIntoPlay = true, List<bool> wasCardPlayed = null, bool optional = false, bool showMessageIfFailed = true, bool shuffleAfterwardsIfDeck = true)
        {
            // If we find the card, set this to true
            bool found = false;

            // Search over all locations
            foreach (Location location in locations)
            {
                // For each location that holds a card with this identifier...
                if (location.Cards.Any(c => c.Identifier == identifier))
                {
                    // Each location holding a match gets its own call. With copies in two
                    // locations, up to two cards can be played, one from each, and each deck
                    // location may be shuffled separately.
                    IEnumerator coroutine = PlayCardFromLocation(location, identifier, isPutIntoPlay, wasCardPlayed, optional, showMessageIfFailed, shuffleAfterwardsIfDeck);
                    if (UseUnityCoroutines)
                    {
                        yield return GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        GameController.ExhaustCoroutine(coroutine);
                        yield return null;
                    }

                    // found becomes true even if the nested call ended without playing. It only
                    // records that some location held a card with the identifier.
                    found = true;
                }
            }

            // The failure message is considered only when none of the given locations held the
            // card.
            if (!found && showMessageIfFailed)
            {
                IEnumerable<Card> findCard = FindCardsWhere(c => c.Identifier == identifier, true);
                Card card = findCard.FirstOrDefault();
                if (card != null)
                {
                    // The default text lists every searched location as a comma list. It is kept
                    // unless one of the special cases below replaces it.
                    string message = Card.Title + " could not find " + card.Title + " in " + locations.Select(l => l.GetFriendlyName()).ToCommaList() + ".";
                    // The more specific wording is used only when exactly one card with this
                    // identifier exists in the search. With several copies, the generic "could not
                    // find" text stays.
                    if (findCard.Count() == 1)
                    {
                        // A card in play with game text gets "already in play". One in play
                        // without game text is described by its current location instead. A card
                        // that is not in play keeps the generic text.
                        if (card.IsInPlayAndHasGameText)
                        {
                            message = card.Title + " is already in play.";
                        }
                        else if (card.IsInPlay)
                        {
                            message = card.Title + " is " + card.Location.GetFriendlyName() + ".";
                        }
                    }
                    // This failure note uses Medium priority, while the messages sent by
                    // PlayCardFromLocation use High.
                    IEnumerator coroutine = SendMessage(message, Priority.Medium, null, true);
                    if (UseUnityCoroutines)
                    {
                        yield return GameController.StartCoroutine(coroutine);
                    }
                    else
                    {
                        GameController.ExhaustCoroutine(coroutine);
                        yield return null;
                    }
                }
            }
        }

        #region Properties, used for conditional effects

        // HasBeenSetToTrueThisTurn
        protected bool HasBeenSetToTrueThisTurn(string key, Func<CardPropertiesJournalEntry, bool> cardPropertiesToConsider = null)
        {
            // By default only entries about this card count. A filter passed by the caller
            // replaces this default entirely rather than adding to it, so it must limit the card
            // itself if that matters.
            if (cardPropertiesToConsider == null)
            {
                cardPropertiesToConsider = (cp => cp.Card == Card);
            }
            // The result is true when any entry for the key this turn has BoolValue true. Entries
            // with a null or false value count as not set, and a true entry is not cancelled by a
            // later false entry for the same key.
            return Journal.CardPropertiesEntriesThisTurn(cardPropertiesToConsider).Where(e => e.Key == key).Any(e => e.BoolValue != null && e.BoolValue.Value);
        }

        // HasBeenSetToTrueThisGame
        protected bool HasBeenSetToTrueThisGame(string key, Func<CardPropertiesJournalEntry, bool> cardPropertiesToConsider = null)
        {
            if (cardPropertiesToConsider == null)
            {
                cardPropertiesToConsider = (cp => cp.Card == Card);
            }
            // This is the same test as the per-turn version, but over every matching journal entry
            // of the game.
            return Journal.CardPropertiesEntries(cardPropertiesToConsider).Where(e => e.Key == key).Any(e => e.BoolValue != null && e.BoolValue.Value);
        }

        // HasBeenSetToTrueThisRound
        protected bool HasBeenSetToTrueThisRound(string key, Func<CardPropertiesJournalEntry, bool> cardPropertiesToConsider = null)
        {
            if (cardPropertiesToConsider == null)
            {
                cardPropertiesToConsider = (cp => cp.Card == Card);
            }
            // This is the same test again, limited to entries from the current round.
            return Journal.CardPropertiesEntriesThisRound(cardPropertiesToConsider).Where(e => e.Key == key).Any(e => e.BoolValue != null && e.BoolValue.Value);
        }

        #endregion

        protected IEnumerator EachPlayerDiscardsCards(int minNumberOfCardsPerHero, int? maxNumberOfCardsPerHero, List<DiscardCardAction> storedResultsDiscard = null, bool allowAutoDecideHeroes = true, int? requiredNumberOfHeroes = null, bool showCounter = false, LinqCardCriteria cardCriteria = null)
        {
            // All arguments are forwarded unchanged, with GetCardSource added so the engine
            // attributes the discards to this card.
            IEnumerator coroutine = GameController.EachPlayerDiscardsCards(minNumberOfCardsPerHero, maxNumberOfCardsPerHero, storedResultsDiscard, allowAutoDecideHeroes, requiredNumberOfHeroes, showCounter, cardCriteria, GetCardSource());
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(coroutine);
            }
            else
            {
                GameController.ExhaustCoroutine(coroutine);
                yield return null;
            }
        }

        protected IEnumerator EachPlayerShufflesTheirTrashIntoTheirDeck(HeroTurnTakerController decisionMaker)
        {
            // Only heroes that are neither incapacitated nor out of the game are offered.
            // decisionMaker drives the selection, and each chosen hero's trash is shuffled into
            // that hero's own deck through ShuffleTrashIntoDeck.
            IEnumerator coroutine = SelectTurnTakersAndDoAction(decisionMaker, new LinqTurnTakerCriteria(tt => tt.IsHero && !tt.ToHero().IsIncapacitatedOrOutOfGame, "active heroes"), SelectionType.ShuffleTrashIntoDeck, tt => ShuffleTrashIntoDeck(tt));
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(coroutine);
            }
            else
            {
                GameController.ExhaustCoroutine(coroutine);
                yield return null;
            }
        }

        protected IEnumerator EachPlayerDiscardsSpecificCards(HeroTurnTakerController decisionMaker, LinqCardCriteria cardCriteria, bool allowAutoDecide = true)
        {

            // Create a new criteria with additional constraints that the card is in hand
            // Silently ignore if a criteria has already been applied that says it needs to be in play
            LinqCardCriteria inHand = new LinqCardCriteria(cardCriteria, c => c.IsInHand);

            // Determine which discards we can make
            if (FindCardsWhere(inHand.Criteria, false).Count() > 0)
            {
                // This runs when at least one card that matches and is in a hand exists anywhere
                // in the game. decisionMaker then makes the discards through DiscardCards, using
                // the combined in-hand criteria.
                IEnumerator coroutine = DiscardCards(decisionMaker, inHand);
                if (UseUnityCoroutines)
                {
                    yield return GameController.StartCoroutine(coroutine);
                }
                else
                {
                    GameController.ExhaustCoroutine(coroutine);
                    yield return null;
                }
            }
            else
            {
                // The message uses the caller's original description, which does not mention
                // hands, and then names hero hands explicitly.
                IEnumerator coroutine = SendMessage("There are no " + cardCriteria.GetDescription() + " in any hero's hand.", Priority.Medium, null, true);
                if (UseUnityCoroutines)
                {
                    yield return GameController.StartCoroutine(coroutine);
                }
                else
                {
                    GameController.ExhaustCoroutine(coroutine);
                    yield return null;
                }
            }
        }

        // Many heroes say something like 'each player may move a card...' e.g. Ra, Liberty
        protected IEnumerator EachPlayerMovesCards(int? minNumberOfCards, int maxNumberOfCards, SelectionType selectionType, LinqCardCriteria cardCriteria, Func<HeroTurnTaker, Location> fromLocation, Func<HeroTurnTaker, IEnumerable<MoveCardDestination>> toLocation, int? numberOfHeroes = null, int? requiredNumberOfHeroes = null, List<SelectCardDecision> storedResults = null, List<MoveCardAction> storedResultsMove = null, bool isPutIntoPlay = false, bool shuffleSourceAfterwards = false, bool playIfMovingToPlayArea = true, bool flipFaceDown = false, IEnumerable<Card> associatedCards = null, bool showOutput = false)
        {
            // This predicate decides which turn takers count as eligible. It is used both to count
            // heroes for autoDecide and as the selection criteria, so both always agree.
            Func<TurnTaker, bool> heroWithCardToMove =
                tt =>
                {
                    // A turn taker can only qualify if it is a hero that is neither incapacitated
                    // nor out of the game. Only then are its cards inspected.
                    bool hasCardToMove = tt.IsHero && !tt.ToHero().IsIncapacitatedOrOutOfGame;

                    if (hasCardToMove)
                    {
                        // Determine whether the hero has cards to move
                        Location from = fromLocation(tt.ToHero());
                        // Candidates are the cards in that hero's source location, as given by
                        // fromLocation, that pass the caller's criteria.
                        IEnumerable<Card> cardsToMove =
                            FindCardsWhere(c => c.IsInLocation(from) && cardCriteria.Criteria(c), false);
                        hasCardToMove = hasCardToMove && cardsToMove.Count() > 0;

                        // If the destination is the play area, the hero must have a card that can be placed into play
                        if (hasCardToMove &&
                            toLocation(tt.ToHero()).All(d => d.Location.IsPlayArea) && playIfMovingToPlayArea)
                        {
                            // This check applies when every destination is a play area (which
                            // includes an empty destination list, since All is true for no
                            // elements) and playIfMovingToPlayArea is set. At least one candidate
                            // must then be playable by CanPlayCard, so heroes holding only
                            // unplayable candidates are not offered.
                            hasCardToMove =
                                hasCardToMove && cardsToMove.Any(c =>
                                    GameController.CanPlayCard(FindCardController(c), isPutIntoPlay) == CanPlayCardResult.CanPlay);
                        }
                    }

                    return hasCardToMove;
                };

            // Automatic decisions stay on unless there is a real choice of heroes. For example,
            // numberOfHeroes 2 with 3 eligible heroes turns autoDecide off, while 2 or fewer
            // eligible heroes keeps it on.
            bool autoDecide = true;
            if (numberOfHeroes != null && numberOfHeroes.Value < FindTurnTakersWhere(heroWithCardToMove).Count())
            {
                autoDecide = false;
            }

            // There is no single decision maker here. Each chosen hero moves cards through their
            // own HeroTurnTakerController, from their own source to their own destinations. The
            // same storedResults and storedResultsMove lists are passed to every hero's move.
            IEnumerator coroutine = SelectTurnTakersAndDoAction(null, new LinqTurnTakerCriteria(heroWithCardToMove, "heroes with " + cardCriteria.GetDescription() + " to move"), selectionType,
                tt =>
                    SelectCardsFromLocationAndMoveThem(FindHeroTurnTakerController(tt.ToHero()),
                        fromLocation(tt.ToHero()),
                        minNumberOfCards, maxNumberOfCards, cardCriteria,
                        toLocation(tt.ToHero()), isPutIntoPlay, playIfMovingToPlayArea, shuffleSourceAfterwards,
                        false, storedResults, storedResultsMove, false, flipFaceDown, showOutput), numberOfHeroes, false, requiredNumberOfHeroes, null, autoDecide, associatedCards: associatedCards);
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(coroutine);
            }
            else
            {
                GameController.ExhaustCoroutine(coroutine);
                yield return null;
            }
        }

        protected IEnumerator EachPlayerDestroysTheirCards(LinqTurnTakerCriteria heroTurnTakerCriteria, LinqCardCriteria cardCriteria, int? numberOfCards = 1, int? requiredNumberOfCards = null, int? requiredNumberOfHeroes = null, List<DestroyCardAction> storedResults = null)
        {
            // If requiring zero cards, no hero needs to destroy anything
            if (requiredNumberOfCards != null && requiredNumberOfCards == 0)
            {
                // When zero cards are required, no hero is required either. The eligible heroes
                // are active heroes that pass heroTurnTakerCriteria and own a matching card in
                // play with game text; each chosen hero destroys cards they own that match
                // cardCriteria, with results going to storedResults. The selection text uses the
                // caller's description, or "heroes with … in play" when that is null.
                requiredNumberOfHeroes = 0;
            }

            // Search over all hero turn takers, applying criteria
            LinqTurnTakerCriteria heroWithCardInPlay =
                new LinqTurnTakerCriteria(tt => tt.IsHero && !tt.ToHero().IsIncapacitatedOrOutOfGame && heroTurnTakerCriteria.Criteria(tt) && tt.HasCardsWhere(c => c.Owner == tt && c.IsInPlayAndHasGameText && cardCriteria.Criteria(c)), heroTurnTakerCriteria.Description ?? "heroes with " + cardCriteria.GetDescription() + " in play");

            // Have each hero destroy their own cards as described by the criteria
            IEnumerator coroutine = SelectTurnTakersAndDoAction(null, heroWithCardInPlay, SelectionType.DestroyCard, tt => SelectAndDestroyCards(ToHeroTurnTakerController(tt), new LinqCardCriteria(c => c.Owner == tt && cardCriteria.Criteria(c), cardCriteria.GetDescription() + " owned by " + tt.Name), numberOfCards, false, requiredNumberOfCards, null, storedResults), null, false, requiredNumberOfHeroes, null, true);
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(coroutine);
            }
            else
            {
                GameController.ExhaustCoroutine(coroutine);
                yield return null;
            }
        }

        // e.g. Knight Errant, Baron Blade
        protected IEnumerator RevealTopCard_PutItBackOrDiscardIt(HeroTurnTakerController hero, Location location)
        {
            // Reveal the top card
            List<Card> cards = new List<Card>();
            // Exactly one card is revealed from the location, and the revealed cards are collected
            // into the list.
            IEnumerator revealE = RevealCards(location, 1, cards);
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(revealE);
            }
            else
            {
                GameController.ExhaustCoroutine(revealE);
                yield return null;
            }
            // When nothing was revealed, revealedCard is null. The decision is then skipped, but
            // the cleanup below still runs.
            Card revealedCard = GetRevealedCard(cards);

            // If there is a card...
            if (revealedCard != null)
            {
                // Ask the hero whether to discard the revealed card or to return it.
                List<YesNoDecision> yesNo = new List<YesNoDecision>();
                List<IDecision> decisionSources = new List<IDecision>();
                // The yes/no decision is stored in yesNo and read back once the coroutine has
                // finished.
                IEnumerator topCardE = MakeYesNoDiscardCardDecision(hero, SelectionType.DiscardCard, revealedCard, yesNo);
                if (UseUnityCoroutines)
                {
                    yield return GameController.StartCoroutine(topCardE);
                }
                else
                {
                    GameController.ExhaustCoroutine(topCardE);
                    yield return null;
                }
                // Only a completed decision with a non-null answer is acted on. Otherwise the card
                // is left untouched here and handled only by the cleanup.
                YesNoDecision firstCompletedDecision = yesNo.Where(d => d.Completed).FirstOrDefault();
                if (firstCompletedDecision != null && firstCompletedDecision.Answer != null)
                {
                    // Recording the decision in decisionSources lets the move below be linked to
                    // the choice that caused it.
                    decisionSources.Add(firstCompletedDecision);

                    // Return the card if they answered no
                    if (!firstCompletedDecision.Answer.Value)
                    {
                        // On a "no" answer, the card is moved back to the location it came from. A
                        // "yes" answer moves nothing in this method.
                        IEnumerator moveE = MoveCard(revealedCard, location, false, false, false, true, false, decisionSources);
                        if (UseUnityCoroutines)
                        {
                            yield return GameController.StartCoroutine(moveE);
                        }
                        else
                        {
                            GameController.ExhaustCoroutine(moveE);
                            yield return null;
                        }
                    }
                }

            }

            // Clean up revealed cards
            List<Location> toRevealed = new List<Location>();
            // Cleanup covers the revealed area of the location's owner, and it runs on every path,
            // whether or not a card was revealed or a decision made.
            toRevealed.Add(location.OwnerTurnTaker.Revealed);
            IEnumerator e = CleanupCardsAtLocations(toRevealed, location, false, true, false, false, false, true);
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(e);
            }
            else
            {
                GameController.ExhaustCoroutine(e);
                yield return null;
            }
        }

        // e.g. Mainstay, Obsidian
		protected IEnumerator RevealTopCardOfEachDeck_ReplaceOrDiscardIt(HeroTurnTakerController hero, LinqTurnTakerCriteria turnTakerCriteria = null, LinqCardCriteria autoDiscardCriteria = null, bool showCards = false)
        {
            // Without a criteria, every turn taker passes and can be selected.
            if (turnTakerCriteria == null)
            {
                turnTakerCriteria = new LinqTurnTakerCriteria(tt => true);
            }

            // Revealed cards are not displayed unless showCards asks for them to be shown as a
            // message.
            RevealedCardDisplay display = RevealedCardDisplay.None;
            if (showCards)
            {
                display = RevealedCardDisplay.Message;
            }

            // Show each player the top card of their deck
            IEnumerator e = SelectTurnTakersAndDoAction(DecisionMaker, turnTakerCriteria, SelectionType.RevealCardsFromDeck,
                tt =>
                    RevealCards_MoveMatching_ReturnNonMatchingCards(tt.Deck, false, false, false, autoDiscardCriteria, null,
                                                                    1, false, false, display, false, false));
            // For each selected turn taker, one card is revealed from that turn taker's deck.
            // autoDiscardCriteria, which may be null, is forwarded as the criteria to the
            // reveal-and-move call.
            if (UseUnityCoroutines)
            {
                yield return GameController.StartCoroutine(e);
            }
            else
            {
                GameController.ExhaustCoroutine(e);
                yield return null;
            }
        }

    }
}
