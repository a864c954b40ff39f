// Stand-in for the card game engine, which cannot be had here: the game model (game, turn takers,
// cards, locations, deck lists), enough for the project's code to run on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace Handelabra.Sentinels.Engine.Model
{
    public enum DamageType { Melee, Energy, Toxic }

    public enum Phase { Start, PlayCard, UsePower, DrawCard, End }

    public enum EndingResult { EnvironmentDefeat }

    public class TurnPhase
    {
        public TurnPhase(TurnTaker turnTaker, Phase phase)
        {
            TurnTaker = turnTaker;
            Phase = phase;
            PhaseActionCount = phase == Phase.PlayCard || (turnTaker.IsHero && phase != Phase.Start && phase != Phase.End) ? 1 : 0;
        }

        public TurnTaker TurnTaker { get; private set; }
        public Phase Phase { get; private set; }
        // How many plays, powers or draws this phase allows.
        public int PhaseActionCount { get; internal set; }
    }

    public class Game
    {
        private readonly List<TurnTaker> _turnTakers;

        // Turn takers in turn order: villain, heroes, environment.
        public Game(IEnumerable<string> deckIdentifiers, int seed = 0)
        {
            Random = new Random(seed);
            Journal = new Journal(this);
            _turnTakers = deckIdentifiers.Select(id => new DeckDefinition(id))
                .Select(d => d.Kind == "hero" ? new HeroTurnTaker(this, d) : new TurnTaker(this, d)).ToList();
        }

        public IEnumerable<TurnTaker> TurnTakers { get { return _turnTakers; } }
        public Journal Journal { get; private set; }
        public Random Random { get; private set; }
        public int Round { get; internal set; }
        public int? TurnIndex { get; internal set; }
        public TurnPhase ActiveTurnPhase { get; internal set; }
        public TurnTaker ActiveTurnTaker { get { return ActiveTurnPhase?.TurnTaker; } }
        // A game made here is of model version 2, whose journal entries keep their turn index.
        public int SavedModelVersion { get; } = 2;

        // Every card in a location of the game, next-to cards included.
        public IEnumerable<Card> Cards { get { return _turnTakers.SelectMany(tt => tt.Locations).SelectMany(l => l.AllCards); } }
    }

    public class TurnTaker
    {
        internal TurnTaker(Game game, DeckDefinition deck)
        {
            Game = game;
            Identifier = deck.Identifier;
            Name = deck.Name;
            Kind = deck.Kind;
            Deck = new Location(this, "deck");
            Trash = new Location(this, "trash");
            PlayArea = new Location(this, "play area");
            Revealed = new Location(this, "revealed cards");
            OffToTheSide = new Location(this, "cards off to the side");
            OutOfGame = new Location(this, "cards out of the game");
            // The deck list names the top card first.
            foreach (CardDefinition definition in deck.CardDefinitions)
            {
                (definition.IsCharacter ? PlayArea : Deck).AddCard(new Card(definition, this, 0, false), !definition.IsCharacter);
            }
        }

        public Game Game { get; private set; }
        public string Identifier { get; private set; }
        public string Name { get; private set; }
        internal string Kind { get; private set; }
        public Location Deck { get; private set; }
        public Location Trash { get; private set; }
        public Location PlayArea { get; private set; }
        public Location Revealed { get; private set; }
        public Location OffToTheSide { get; private set; }
        public Location OutOfGame { get; private set; }
        internal virtual IEnumerable<Location> Locations { get { return new[] { Deck, Trash, PlayArea, Revealed, OffToTheSide, OutOfGame }; } }

        public bool IsHero { get { return Kind == "hero"; } }
        public bool IsEnvironment { get { return Kind == "environment"; } }
        public IEnumerable<Card> CharacterCards { get { return GetCardsWhere(c => c.IsCharacter && c.Definition.Deck.Identifier == Identifier); } }
        public Card CharacterCard { get { return CharacterCards.FirstOrDefault(); } }
        public bool HasMultipleCharacterCards { get { return CharacterCards.Count() > 1; } }

        public HeroTurnTaker ToHero()
        {
            return this as HeroTurnTaker;
        }

        // The cards this turn taker owns, wherever they are.
        public IEnumerable<Card> GetCardsWhere(Func<Card, bool> criteria)
        {
            return Game.Cards.Where(c => c.Owner == this && criteria(c));
        }

        public bool HasCardsWhere(Func<Card, bool> criteria)
        {
            return GetCardsWhere(criteria).Any();
        }
    }

    public class HeroTurnTaker : TurnTaker
    {
        internal HeroTurnTaker(Game game, DeckDefinition deck) : base(game, deck)
        {
            Hand = new Location(this, "hand");
        }

        public Location Hand { get; private set; }
        internal override IEnumerable<Location> Locations { get { return base.Locations.Append(Hand); } }
        public bool IsIncapacitatedOrOutOfGame { get { return CharacterCards.All(c => c.IsIncapacitatedOrOutOfGame); } }
    }

    public class Location
    {
        private readonly List<Card> _cards = new List<Card>();
        private readonly string _kind;

        internal Location(TurnTaker owner, string kind, Card ownerCard = null)
        {
            OwnerTurnTaker = owner;
            _kind = kind;
            OwnerCard = ownerCard;
        }

        // Bottom card first, top card last.
        public IEnumerable<Card> Cards { get { return _cards; } }
        public Card TopCard { get { return _cards.LastOrDefault(); } }
        public TurnTaker OwnerTurnTaker { get; private set; }
        public Card OwnerCard { get; private set; }
        public bool IsDeck { get { return _kind == "deck"; } }
        public bool IsPlayArea { get { return _kind == "play area"; } }
        public bool IsHand { get { return _kind == "hand"; } }
        public bool IsTrash { get { return _kind == "trash"; } }
        public bool IsOutOfGame { get { return _kind == "cards out of the game"; } }
        public bool IsNextToCard { get { return OwnerCard != null; } }
        public bool IsInPlay { get { return IsPlayArea || (IsNextToCard && OwnerCard.IsInPlay); } }
        internal IEnumerable<Card> AllCards { get { return _cards.ToList().SelectMany(c => c.NextToLocation.AllCards.Prepend(c)); } }

        public string GetFriendlyName()
        {
            return IsNextToCard ? "next to " + OwnerCard.Title : OwnerTurnTaker.Name + "'s " + _kind;
        }

        // Puts the card on top (or at the bottom), cardsFromEnd cards away from that end.
        public void AddCard(Card card, bool toBottom = false, int cardsFromEnd = 0)
        {
            card.Location?._cards.Remove(card);
            _cards.Insert(toBottom ? cardsFromEnd : _cards.Count - cardsFromEnd, card);
            card.Location = this;
        }

        public void RemoveCard(Card card)
        {
            if (_cards.Remove(card))
            {
                card.Location = null;
            }
        }

        internal void Shuffle(Random random)
        {
            var shuffled = _cards.OrderBy(c => random.Next()).ToList();
            _cards.Clear();
            _cards.AddRange(shuffled);
        }
    }

    public class Card
    {
        public Card(CardDefinition definition, TurnTaker owner, int index, bool isFlipped)
        {
            Definition = definition;
            Owner = owner;
            IsFlipped = isFlipped;
            HitPoints = MaximumHitPoints = definition.HitPoints;
            NextToLocation = new Location(owner, "next to", this);
        }

        public CardDefinition Definition { get; private set; }
        public string Identifier { get { return Definition.Identifier; } }
        public string PromoIdentifierOrIdentifier { get { return Definition.PromoIdentifier ?? Identifier; } }
        public string Title { get { return Definition.Title; } }
        public TurnTaker Owner { get; private set; }
        public Location Location { get; internal set; }
        public Location NextToLocation { get; private set; }
        public int? HitPoints { get; internal set; }
        public int? MaximumHitPoints { get; private set; }
        // A defeated character card lies flipped where it stands.
        public bool IsFlipped { get; internal set; }

        public void SetMaximumHP(int hitPoints, bool alsoSetHP)
        {
            MaximumHitPoints = hitPoints;
            if (alsoSetHP)
            {
                HitPoints = hitPoints;
            }
        }

        private bool HasKeyword(string keyword) { return Definition.Keywords.Contains(keyword); }
        public bool IsCharacter { get { return Definition.IsCharacter; } }
        public bool IsHero { get { return Definition.Deck.Kind == "hero"; } }
        public bool IsVillain { get { return Definition.Deck.Kind == "villain"; } }
        public bool IsEnvironment { get { return Definition.Deck.Kind == "environment"; } }
        public bool IsHeroCharacterCard { get { return IsHero && IsCharacter; } }
        public bool IsMinion { get { return HasKeyword("minion"); } }
        public bool IsOneShot { get { return HasKeyword("one-shot"); } }
        public bool IsTrial { get { return HasKeyword("trial"); } }
        public bool IsTribunalAI { get { return HasKeyword("tribunal a.i."); } }
        public bool IsTarget { get { return MaximumHitPoints != null && !IsFlipped; } }
        public bool IsInPlay { get { return Location != null && Location.IsInPlay; } }
        public bool IsInPlayAndHasGameText { get { return IsInPlay && !IsFlipped; } }
        public bool IsInHand { get { return Location != null && Location.IsHand; } }
        public bool IsInTrash { get { return Location != null && Location.IsTrash; } }
        public bool IsOutOfGame { get { return Location != null && Location.IsOutOfGame; } }
        public bool IsIncapacitatedOrOutOfGame { get { return (IsHeroCharacterCard && IsFlipped) || IsOutOfGame; } }

        public bool IsInLocation(Location location)
        {
            return Location == location;
        }
    }

    public static class TargetEqualityComparer
    {
        public static bool AreCardsTheSameTarget(Card one, Card other)
        {
            return one == other;
        }
    }

    // A deck list: an embedded JSON file named <identifier>DeckList.json.
    public class DeckDefinition
    {
        public DeckDefinition(string identifier)
        {
            var stream = typeof(DeckDefinition).Assembly.GetManifestResourceStream(identifier + "DeckList.json");
            if (stream == null)
            {
                throw new ArgumentException("There is no deck list for " + identifier + ".");
            }
            JsonNode root = JsonNode.Parse(stream);
            Identifier = identifier;
            Name = (string)root["name"];
            Kind = (string)root["kind"];
            CardDefinitions = Read(root["cards"]);
            PromoCardDefinitions = Read(root["promoCards"]);
        }

        private List<CardDefinition> Read(JsonNode cards)
        {
            return cards == null ? new List<CardDefinition>() : cards.AsArray().Select(c => new CardDefinition(this, c)).ToList();
        }

        // The identifiers of every deck list the assembly holds.
        public static IEnumerable<string> Box
        {
            get { return typeof(DeckDefinition).Assembly.GetManifestResourceNames().Where(n => n.EndsWith("DeckList.json")).Select(n => n.Substring(0, n.Length - "DeckList.json".Length)); }
        }

        public string Identifier { get; private set; }
        public string Name { get; private set; }
        public string Kind { get; private set; }
        public IEnumerable<CardDefinition> CardDefinitions { get; private set; }
        public IEnumerable<CardDefinition> PromoCardDefinitions { get; private set; }
    }

    public class CardDefinition
    {
        internal CardDefinition(DeckDefinition deck, JsonNode card)
        {
            Deck = deck;
            Identifier = (string)card["identifier"];
            PromoIdentifier = (string)card["promoIdentifier"];
            Title = (string)card["title"];
            Keywords = card["keywords"]?.AsArray().Select(k => (string)k).ToList() ?? new List<string>();
            HitPoints = (int?)card["hp"];
            IsCharacter = (bool?)card["character"] ?? false;
        }

        public DeckDefinition Deck { get; private set; }
        public string Identifier { get; private set; }
        public string PromoIdentifier { get; private set; }
        public string Title { get; private set; }
        public IEnumerable<string> Keywords { get; private set; }
        public int? HitPoints { get; private set; }
        public bool IsCharacter { get; private set; }
    }
}
