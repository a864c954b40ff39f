/*
 * Checks the game's journal through its record and query methods. The first test shows that Record
 * calls made while Recording is false leave no entry, that entries read back oldest first, and
 * that the most-recent lookup returns the newest entry that matches the filter. The second covers
 * per-card property entries keyed by a string, where the newest value of each type wins, older
 * entries stay queryable and removal clears one key only. The third runs the game across turns and
 * rounds to pin down each time-window filter.
 */
using System.Linq;
using Handelabra.Sentinels.Engine.Model;
using Xunit;

public class JournalTests
{
    [Fact]
    public void RecordsOnlyWhileRecordingAndReadsOldestFirst()
    {
        var g = new TestGame();
        g.RunTo("TheNaturalist", Phase.Start);
        Card henchman = g.Card("StandInHenchman"), brute = g.Card("StandInBrute");
        // Cards played while reaching this phase already have entries, so later counts skip that
        // many.
        int played = g.Journal.PlayCardEntries().Count();
        g.Journal.Recording = false;
        // An entry object is still returned, but GetEntryIndex gives null because it was never
        // stored.
        var dropped = g.Journal.RecordDealDamage(g.Villain, g.Naturalist, 5, DamageType.Melee, null, 0);
        g.Journal.RecordPlayCard(henchman, g.Villain.Owner, false, false, null);
        Assert.Null(g.Journal.GetEntryIndex(dropped));
        Assert.Equal(played, g.Journal.PlayCardEntries().Count());

        g.Journal.Recording = true;
        g.Journal.RecordPlayCard(henchman, g.Villain.Owner, false, false, null);
        g.Journal.RecordPlayCard(brute, g.Villain.Owner, false, false, null);
        var first = g.Journal.RecordDealDamage(g.Villain, g.Naturalist, 2, DamageType.Melee, null, 0);
        var last = g.Journal.RecordDealDamage(g.Villain, henchman, 3, DamageType.Toxic, null, 0);
        Assert.Equal(new[] { henchman, brute }, g.Journal.PlayCardEntries().Skip(played).Select(e => e.CardPlayed));
        // The henchman play made while Recording was off is not counted, so only the two later
        // plays count.
        Assert.Equal(2, g.Journal.NumberOfMinionCardsPlayedThisTurn());
        Assert.Same(last, g.Journal.MostRecentDealDamageEntry(e => true));
        // The filter skips the newer entry aimed at the henchman and returns the older one aimed
        // at The Naturalist.
        Assert.Same(first, g.Journal.MostRecentDealDamageEntry(e => e.TargetCard == g.Naturalist));
        Assert.True(g.Journal.GetEntryIndex(first) < g.Journal.GetEntryIndex(last));
        Assert.Single(g.Journal.QueryJournalEntries<DealDamageJournalEntry>(e => e.TargetCard == henchman));
        Assert.Single(g.Journal.DealDamageEntriesFromCardToCardThisTurn(g.Villain, henchman));
    }

    [Fact]
    public void CardPropertiesKeepTheNewestValueOfEachKindAndCanBeRemoved()
    {
        var g = new TestGame();
        Card card = g.Naturalist;
        // The nullable casts choose the typed overload, so the value is stored as a boolean or an
        // integer.
        g.Journal.RecordCardProperties(card, "flag", (bool?)true);
        g.Journal.RecordCardProperties(card, "flag", (bool?)false);
        g.Journal.RecordCardProperties(card, "count", (int?)3);
        g.Journal.RecordCardProperties(card, "names", new[] { "a", "b" });
        g.Journal.RecordCardProperties(card, "card", g.Villain);
        g.Journal.RecordCardProperties(card, "owner", g.Villain.Owner);
        Assert.False(g.Journal.GetCardPropertiesBoolean(card, "flag"));
        Assert.Equal(3, g.Journal.GetCardPropertiesInteger(card, "count"));
        // An integer stored under "count" does not read back as a boolean, so the result is null.
        Assert.Null(g.Journal.GetCardPropertiesBoolean(card, "count"));
        Assert.Equal(new[] { "a", "b" }, g.Journal.GetCardPropertiesStringList(card, "names"));
        Assert.Same(g.Villain, g.Journal.GetCardPropertiesCard(card, "card"));
        Assert.Same(g.Villain.Owner, g.Journal.GetCardPropertiesTurnTaker(card, "owner"));
        // Properties belong to one card, so the same key on the villain has no value.
        Assert.Null(g.Journal.GetCardPropertiesInteger(g.Villain, "count"));
        // Both "flag" entries remain in the journal even though only the newest one is read.
        Assert.Equal(2, g.Journal.CardPropertiesEntries(e => e.Key == "flag").Count());

        g.Journal.RemoveCardProperties(card, "flag");
        Assert.Null(g.Journal.GetCardPropertiesBoolean(card, "flag"));
        Assert.Equal(3, g.Journal.GetCardPropertiesInteger(card, "count"));
    }

    [Fact]
    public void TimeWindowsFollowTheGamesTurns()
    {
        var g = new TestGame();
        TurnTaker naturalist = g.Naturalist.Owner;
        g.RunTo("TheNaturalist", Phase.Start);
        g.Damage(g.Naturalist, 2);
        Assert.Single(g.Journal.DealDamageEntriesThisTurn());
        Assert.Single(g.Journal.DealDamageEntriesToTargetSinceLastTurn(g.Naturalist, naturalist));

        g.RunTo("TheSentinels", Phase.Start);
        Assert.Empty(g.Journal.DealDamageEntriesThisTurn());
        Assert.Single(g.Journal.DealDamageEntriesThisRound());
        g.Damage(g.Naturalist, 1);
        Card rhino = g.Play("TheFormidableRhinoceros");
        g.Damage(g.Naturalist, 1);
        // The hit dealt during The Naturalist's own turn no longer counts once that turn is over,
        // so only the two later hits are counted.
        Assert.Equal(2, g.Journal.DealDamageEntriesToTargetSinceLastTurn(g.Naturalist, naturalist).Count());
        // ThisRound gives a predicate: one hit from The Naturalist's turn and two from The
        // Sentinels' turn make 3.
        Assert.Equal(3, g.Journal.DealDamageEntries().Count(g.Journal.ThisRound<DealDamageJournalEntry>()));
        // Only the hit dealt after the rhinoceros was played counts.
        Assert.Single(g.Journal.DealDamageEntriesThisTurnSinceCardWasPlayed(rhino));
        // SinceCardWasMoved returns a predicate that counts only entries after the rhinoceros's
        // move into a play area.
        var sinceMoved = g.Journal.SinceCardWasMoved<DealDamageJournalEntry>(rhino, e => e.ToLocation.IsPlayArea);
        Assert.Single(g.Journal.DealDamageEntries(), e => sinceMoved(e));
        // The villain card was not played this turn, so nothing matches.
        Assert.Empty(g.Journal.DealDamageEntriesThisTurnSinceCardWasPlayed(g.Villain));

        g.RunTo("StandInVillain", Phase.Start);
        Assert.Empty(g.Journal.DealDamageEntriesThisRound());
        // The villain's start opens a new round with no damage yet, while the count since The
        // Naturalist's last turn stays at 2.
        Assert.Equal(2, g.Journal.DealDamageEntriesToTargetSinceLastTurn(g.Naturalist, naturalist).Count());
    }
}
