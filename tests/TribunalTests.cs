/*
 * Checks The Celestial Tribunal's cards by placing them into play, or straight into a location,
 * and then running the game to the environment's start or end phase. Many checks depend on which
 * cards a reveal or play turns up, so they rely on the environment deck as the game deals it. The
 * Representative tests answer a pick from the box and follow the chosen hero card into play and
 * back out. Placing cards straight into a NextToLocation gives a target a trial without playing
 * the trial card.
 */
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Model;
using Xunit;

public class TribunalTests
{
    [Fact]
    public void AdjudicatorReducesDamageToEnvironmentTargetsAndRevealsATrial()
    {
        var g = new TestGame();
        Card adjudicator = g.Play("CelestialAdjudicator", true);
        g.Damage(adjudicator, 3);
        Assert.Equal(8, adjudicator.HitPoints);
        g.RunTo("TheCelestialTribunal", Phase.Start);
        // At the environment's start a trial is revealed and placed next to the villain, and
        // TheCelestialChamber, revealed before it, is discarded.
        Assert.Same(g.Villain.NextToLocation, g.Card("FoundWanting").Location);
        Assert.True(g.Card("TheCelestialChamber").IsInTrash);
        // The special string lists each target that has a trial beside it.
        Assert.Equal("targets next to trials: The Stand-In Villain.", g.GC.FindCardController(adjudicator).SpecialStringMaker.GetSpecialStrings().Single());
    }

    [Fact]
    public void ExecutionerDealsEachTargetNextToATrialThreeEnergyDamage()
    {
        var g = new TestGame();
        g.Play("CelestialExecutioner", true);
        g.Play("FoundWanting", true);
        g.Play("ParagonOfSentience", true);
        g.RunTo("TheCelestialTribunal", Phase.Start);
        // Both targets next to a trial take the damage. Because damage was dealt, nothing is
        // revealed and TheCelestialChamber stays in the deck.
        Assert.Equal(new int?[] { 37, 26 }, new[] { g.Villain.HitPoints, g.Naturalist.HitPoints });
        Assert.True(g.Card("TheCelestialChamber").Location.IsDeck);
    }

    [Fact]
    public void ExecutionerRevealsATrialWhenItDealsNoDamage()
    {
        var g = new TestGame();
        g.Play("CelestialExecutioner", true);
        g.RunTo("TheCelestialTribunal", Phase.Start);
        Assert.Same(g.Villain.NextToLocation, g.Card("FoundWanting").Location);
        // With no target next to a trial no damage is dealt, so a trial is revealed instead. The
        // cards revealed before it are discarded.
        Assert.True(g.Card("TheCelestialChamber").IsInTrash && g.Card("CelestialAdjudicator").IsInTrash);
    }

    [Fact]
    public void FoundWantingGoesNextToAVillainTargetWithoutATrialAndLeavesWithIt()
    {
        var g = new TestGame();
        Card henchman = g.Play("StandInHenchman");
        // The villain already has a trial beside it, so FoundWanting must go to the henchman
        // instead.
        g.Villain.NextToLocation.AddCard(g.Card("ParagonOfSentience"));
        Card trial = g.Play("FoundWanting", true);
        Assert.Same(henchman.NextToLocation, trial.Location);
        g.Damage(henchman, 4);
        // The henchman is destroyed and the trial goes to the trash with it. The check then
        // expects TheCelestialChamber in play.
        Assert.True(henchman.IsInTrash && trial.IsInTrash);
        Assert.True(g.Card("TheCelestialChamber").IsInPlay);
    }

    [Fact]
    public void ParagonGoesNextToAHeroCharacterCardWithoutATrialAndLeavesWithIt()
    {
        var g = new TestGame();
        // The Naturalist already has a trial beside it, so the Paragon goes next to The Sentinels'
        // first character instead.
        g.Naturalist.NextToLocation.AddCard(g.Card("FoundWanting"));
        Card trial = g.Play("ParagonOfSentience", true);
        Card sentinel = g.Card("TheSentinelsFirstCharacter");
        Assert.Same(sentinel.NextToLocation, trial.Location);
        g.Damage(sentinel, 10);
        Assert.True(sentinel.IsIncapacitatedOrOutOfGame && trial.IsInTrash);
        Assert.True(g.Card("TheCelestialChamber").IsInPlay);
    }

    [Fact]
    public void RepresentativeBringsAHeroFromTheBoxWhoseDefeatEndsTheGame()
    {
        var g = new TestGame();
        var offered = new List<string>();
        // The offered identifiers are recorded so the checks can see that other versions are
        // offered and heroes already in the game are not.
        g.Answer<SelectFromBoxDecision>(d => { offered.AddRange(d.Choices.Select(c => c.Value)); d.SelectedIdentifier = "SkyScraperCharacter"; });
        Card representative = g.Play("RepresentativeOfEarth");
        Assert.Contains("ExtremistSkyScraperHugeCharacter", offered);
        Assert.DoesNotContain("TheNaturalistCharacter", offered);
        Card hero = representative.NextToLocation.TopCard;
        Assert.True(hero.IsHeroCharacterCard && hero.IsInPlay && hero.Owner == g.Env);
        Assert.Equal(new int?[] { 10, 10 }, new[] { hero.HitPoints, hero.MaximumHitPoints });
        // The chosen hero card keeps an "OverrideTurnTaker" property list recording the deck and
        // character it came from.
        Assert.Equal(new[] { "SkyScraper", "SkyScraperCharacter" }, g.Journal.GetCardPropertiesStringList(hero, "OverrideTurnTaker"));
        // This version has no companion card, so nothing is set off to the side.
        Assert.Empty(g.Env.OffToTheSide.Cards);

        g.Damage(hero, 10);
        Assert.True(g.GC.IsGameOver);
        // Losing this hero ends the game as an environment defeat.
        Assert.Equal(EndingResult.EnvironmentDefeat, g.GC.EndingResult);
        Assert.Equal("The Earth is sentenced to destruction.", g.GC.Messages.Last());
    }

    [Fact]
    public void RepresentativeLeavingPlaySendsAnExtremistSkyScraperAndItsCompanionBackToTheBox()
    {
        var g = new TestGame();
        g.Answer<SelectFromBoxDecision>(d => d.SelectedIdentifier = "ExtremistSkyScraperHugeCharacter");
        Card representative = g.Play("RepresentativeOfEarth");
        Card hero = representative.NextToLocation.TopCard;
        // The extremist version brings a second card off to the side with 10 hit points.
        Card companion = g.Env.OffToTheSide.Cards.Single();
        Assert.Equal("ExtremistSkyScraperNormalCharacter", companion.PromoIdentifierOrIdentifier);
        Assert.Equal(10, companion.HitPoints);

        g.Helper.Destroy(representative);
        Assert.True(representative.IsInTrash);
        // Destroying the Representative returns both cards to the box: they have no location and
        // no controller, and the game goes on.
        Assert.True(hero.Location == null && companion.Location == null);
        Assert.Null(g.GC.FindCardController(hero) ?? g.GC.FindCardController(companion));
        Assert.False(g.GC.IsGameOver);

        // Choosing nothing leaves the Representative with no card beside it. Play returns the same
        // card found by identifier, so the old variable still refers to it.
        g.Answer<SelectFromBoxDecision>(d => d.SelectedIdentifier = null);
        g.Play("RepresentativeOfEarth");
        g.Helper.Destroy(representative);
        Assert.True(representative.IsInTrash && representative.NextToLocation.Cards.Count() == 0);
    }

    [Fact]
    public void ChamberBringsBackATribunalAIAndPlaysACardWhenNoTrialIsInPlay()
    {
        var g = new TestGame();
        g.Play("TheCelestialChamber", true);
        Card executioner = g.Card("CelestialExecutioner");
        g.Env.Trash.AddCard(executioner);
        g.RunTo("TheCelestialTribunal", Phase.Start);
        // With the executioner in the trash, the chamber returns it to play at the environment's
        // start.
        Assert.True(executioner.IsInPlay);
        g.RunTo("TheCelestialTribunal", Phase.End);
        // The adjudicator is in play in both chamber tests, so only FoundWanting's location shows
        // whether the chamber played a card.
        Assert.True(g.Card("CelestialAdjudicator").IsInPlay && g.Card("FoundWanting").IsInPlay);
    }

    [Fact]
    public void ChamberPlaysNoCardWhileATrialIsInPlay()
    {
        var g = new TestGame();
        g.Play("TheCelestialChamber", true);
        g.Play("ParagonOfSentience", true);
        g.RunTo("TheCelestialTribunal", Phase.End);
        // With a trial in play FoundWanting stays in the deck, so the chamber played nothing.
        Assert.True(g.Card("CelestialAdjudicator").IsInPlay && g.Card("FoundWanting").Location.IsDeck);
    }
}
