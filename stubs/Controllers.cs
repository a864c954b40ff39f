// Stand-in for the card game engine, which cannot be had here: turn taker controllers, the card
// controller factory, card sources and the special strings a card shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller
{
    /// <summary>
    /// Building a turn taker controller makes a card controller for each card that
    /// turnTaker.GetCardsWhere returns under an always-true filter. For each card, reflection looks
    /// for a class named from the deck and card identifiers, and a plain CardController is used
    /// when none exists. Card lookups go through the GameController. SpecialStringMaker stores
    /// closures, so each card list is fetched again every time GetSpecialStrings runs.
    /// </summary>
    public class TurnTakerController
    {
        private readonly List<CardController> _cardControllers = new List<CardController>();

        public TurnTakerController(TurnTaker turnTaker, GameController gameController)
        {
            TurnTaker = turnTaker;
            GameController = gameController;
            foreach (Card card in turnTaker.GetCardsWhere(c => true))
            {
                AddCardController(CardControllerFactory.CreateInstance(card, this, turnTaker.Identifier));
            }
        }

        public TurnTaker TurnTaker { get; private set; }
        public GameController GameController { get; private set; }
        public IEnumerable<CardController> CardControllers { get { return _cardControllers; } }

        public void AddCardController(CardController cardController)
        {
            _cardControllers.Add(cardController);
        }

        public void RemoveCardController(CardController cardController)
        {
            _cardControllers.Remove(cardController);
        }

        // The cards this turn taker owns.
        public IEnumerable<Card> FindCardsWhere(Func<Card, bool> criteria)
        {
            return GameController.FindCardsWhere(c => c.Owner == TurnTaker && criteria(c));
        }
    }

    public class HeroTurnTakerController : TurnTakerController
    {
        public HeroTurnTakerController(TurnTaker turnTaker, GameController gameController) : base(turnTaker, gameController)
        {
        }

        public HeroTurnTaker HeroTurnTaker { get { return TurnTaker.ToHero(); } }
    }

    public static class CardControllerFactory
    {
        // The deck's own controller class for the card where there is one, else a plain CardController.
        public static CardController CreateInstance(Card card, TurnTakerController turnTakerController, string deckIdentifier)
        {
            Type type = typeof(CardController).Assembly.GetType("Handelabra.Sentinels.Engine.Controller." + deckIdentifier + "." + card.Identifier + "CardController");
            return type == null ? new CardController(card, turnTakerController) : (CardController)Activator.CreateInstance(type, card, turnTakerController);
        }
    }

    public class CardSource
    {
        private readonly List<CardSource> _associatedCardSources = new List<CardSource>();

        public CardSource(CardController cardController)
        {
            CardController = cardController;
        }

        public CardController CardController { get; private set; }
        public Card Card { get { return CardController.Card; } }

        public void AddAssociatedCardSource(CardSource cardSource)
        {
            _associatedCardSources.Add(cardSource);
        }
    }

    public class SpecialStringMaker
    {
        private readonly CardController _cardController;
        private readonly List<Func<string>> _specialStrings = new List<Func<string>>();

        public SpecialStringMaker(CardController cardController)
        {
            _cardController = cardController;
        }

        public void ShowListOfCards(LinqCardCriteria criteria)
        {
            _specialStrings.Add(() =>
            {
                var titles = _cardController.GameController.FindCardsWhere(criteria.Criteria).Select(c => c.Title).ToList();
                return criteria.GetDescription() + ": " + (titles.Any() ? titles.ToCommaList() : "none") + ".";
            });
        }

        // The texts the card shows now.
        public IEnumerable<string> GetSpecialStrings()
        {
            return _specialStrings.Select(s => s()).ToList();
        }
    }
}
