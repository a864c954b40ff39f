/*
 * Plays The Naturalist's cards into a fresh default game and reads hit points, hand sizes and
 * trash to check each card's rules. Test damage comes from the villain character card through
 * TestGame.Damage. Forms are either played as cards or given through ActivateEffectStatusEffect
 * with the Rhinoceros key. Decisions are answered in advance with Answer or by setting
 * GC.AnswerDecision. That rule stays in force until it is replaced or set to null.
 */
using System.Linq;
using Handelabra.Sentinels.Engine.Controller.TheNaturalist;
using Handelabra.Sentinels.Engine.Model;
using Xunit;

public class NaturalistTests
{
    /// <summary>
    /// This key is passed to ActivateEffectStatusEffect to give a turn taker or card the rhinoceros
    /// form without the form card being in play.
    /// </summary>
    const string Rhinoceros = NaturalistCardController.RHINOCEROS;
    static readonly string[] Forms = { "TheNimbleGazelle", "TheFormidableRhinoceros", "TheCunningCrocodile" };

    /// <summary>
    /// Runs the card controller's power coroutine to completion directly, outside any power phase.
    /// </summary>
    static void UsePower(TestGame g, Card card) => g.Run(g.GC.FindCardController(card).UsePower());

    [Fact]
    public void IndomitableForceReducesAndRedirectsDamageUntilTheStartOfItsTurn()
    {
        var g = new TestGame();
        g.Play("TheFormidableRhinoceros");
        Card force = g.Play("IndomitableForce");
        Card sentinel = g.Card("TheSentinelsFirstCharacter");
        g.Damage(g.Naturalist, 3);
        g.Damage(sentinel, 3);
        Assert.Equal(new int?[] { 25, 10 }, new[] { g.Naturalist.HitPoints, sentinel.HitPoints });
        g.RunTo("TheNaturalist", Phase.Start);
        // The card leaves play at the start of The Naturalist's turn, so it is played again to
        // check the redirect still works.
        Assert.True(force.IsInTrash);
        g.Play("IndomitableForce");
        g.Damage(sentinel, 3);
        Assert.Equal(new int?[] { 23, 10 }, new[] { g.Naturalist.HitPoints, sentinel.HitPoints });
    }

    [Fact]
    public void IndomitableForceRedirectsOnlyWhileTheRhinocerosIsInPlayAndTheAnswerIsYes()
    {
        var g = new TestGame();
        g.Play("IndomitableForce");
        Card rhino = g.Play("TheFormidableRhinoceros");
        Card sentinel = g.Card("TheSentinelsFirstCharacter");
        // Answering no keeps the 3 damage on The Sentinels' card.
        g.Answer<YesNoDecision>(d => d.Answer = false);
        g.Damage(sentinel, 3);
        Assert.Equal(7, sentinel.HitPoints);
        // With no answer rule the redirect is taken, so The Naturalist takes the hit and The
        // Sentinels' card stays at 7.
        g.GC.AnswerDecision = null;
        g.Damage(sentinel, 3);
        Assert.Equal(new int?[] { 27, 7 }, new[] { g.Naturalist.HitPoints, sentinel.HitPoints });
        // Once the rhinoceros leaves play nothing is redirected, and the sentinel drops from 7 to
        // 4.
        g.Helper.Destroy(rhino);
        g.Damage(sentinel, 3);
        Assert.Equal(4, sentinel.HitPoints);
    }

    [Fact]
    public void IndomitableForceFollowsRhinocerosStatusEffectsAndLetsSeveralCharacterCardsChoose()
    {
        var g = new TestGame();
        g.Play("IndomitableForce");
        var effect = new ActivateEffectStatusEffect(g.TT("TheSentinels"), null, Rhinoceros);
        // The effect ends at the villain's next turn start, which ends the redirect to The
        // Sentinels.
        effect.UntilStartOfNextTurn(g.Villain.Owner);
        g.Helper.Give(effect);
        Card second = g.Card("TheSentinelsSecondCharacter");
        // The Sentinels hold more than one character card, so a choice picks which one takes the
        // redirected damage.
        g.Answer<SelectCardDecision>(d => d.SelectedCard = second);
        g.Damage(g.Naturalist, 3);
        Assert.Equal(new int?[] { 29, 7 }, new[] { g.Naturalist.HitPoints, second.HitPoints });
        g.RunTo("StandInVillain", Phase.Start);
        g.Damage(g.Naturalist, 3);
        // After the effect ends the second card stays at 7, so no more damage was redirected to
        // it.
        Assert.Equal(new int?[] { 27, 7 }, new[] { g.Naturalist.HitPoints, second.HitPoints });
    }

    [Fact]
    public void NaturalBornVigorAllowsOneMorePowerEachTurnIncludingTheTurnItIsPlayedIn()
    {
        var g = new TestGame();
        g.RunTo("TheNaturalist", Phase.UsePower);
        g.Play("NaturalBornVigor");
        // The count is already 2 in the phase where the card was played, not only in later turns.
        Assert.Equal(2, g.Game.ActiveTurnPhase.PhaseActionCount);
        g.RunTo("TheSentinels", Phase.UsePower);
        Assert.Equal(1, g.Game.ActiveTurnPhase.PhaseActionCount);
        g.RunTo("TheNaturalist", Phase.UsePower);
        Assert.Equal(2, g.Game.ActiveTurnPhase.PhaseActionCount);
    }

    /// <summary>
    /// Each row gives the damage taken, the expected hit points at the start of the next Naturalist
    /// turn, and whether the card has gone to the trash.
    /// </summary>
    [Theory]
    [InlineData(6, 27, true)]
    [InlineData(2, 29, false)]
    public void NaturalBornVigorHealsAtTheStartOfItsTurnAndGoesOnlyAfterAFullFour(int damage, int hitPoints, bool destroyed)
    {
        var g = new TestGame();
        Card vigor = g.Play("NaturalBornVigor");
        g.Damage(g.Naturalist, damage);
        g.RunTo("TheNaturalist", Phase.Start);
        Assert.Equal(hitPoints, g.Naturalist.HitPoints);
        Assert.Equal(destroyed, vigor.IsInTrash);
    }

    [Fact]
    public void NaturalFormsPowerActivatesEveryActiveForm()
    {
        var g = new TestGame();
        foreach (string form in Forms) g.Play(form);
        Card power = g.Play("NaturalFormsPower");
        g.Damage(g.Naturalist, 5);
        UsePower(g, power);
        Assert.Equal(2, g.Hero("TheNaturalist").Hand.Cards.Count());
        // All three forms act: the hand holds two cards, the villain has taken 2, and The
        // Naturalist regains a point after the 5 damage.
        Assert.Equal(new int?[] { 26, 38 }, new[] { g.Naturalist.HitPoints, g.Villain.HitPoints });
    }

    [Fact]
    public void DeclinedFormEffectsAndAnUnchosenTargetDoNothing()
    {
        var g = new TestGame();
        g.Play("TheNimbleGazelle");
        g.Play("TheCunningCrocodile");
        Card power = g.Play("NaturalFormsPower");
        // Declining the yes/no question skips the draw, so the hand stays empty.
        g.Answer<YesNoDecision>(d => d.Answer = false);
        UsePower(g, power);
        Assert.Empty(g.Hero("TheNaturalist").Hand.Cards);
        // The target choice is optional, and choosing null deals no damage, so the villain stays
        // at 40. The draw question now gets no answer and the draw happens.
        g.Answer<SelectCardDecision>(d => { Assert.True(d.IsOptional); d.SelectedCard = null; });
        UsePower(g, power);
        Assert.Equal(2, g.Hero("TheNaturalist").Hand.Cards.Count());
        Assert.Equal(40, g.Villain.HitPoints);
        Assert.DoesNotContain(g.GC.Messages, m => m.Contains("cannot currently activate"));
    }

    [Fact]
    public void WithNoActiveFormThePowerAndPrimalChargeSaySo()
    {
        var g = new TestGame();
        UsePower(g, g.Play("NaturalFormsPower"));
        g.Play("PrimalCharge");
        // Each of the two effects sends the message once, so the count is 2.
        Assert.Equal(2, g.GC.Messages.Count(m => m == "The Naturalist cannot currently activate any form effects."));
    }

    [Fact]
    public void PrimalChargeActivatesEveryActiveForm()
    {
        var g = new TestGame();
        foreach (string form in Forms) g.Play(form);
        Card charge = g.Play("PrimalCharge");
        Assert.Equal(4, g.Hero("TheNaturalist").Hand.Cards.Count());
        // Primal Charge gives more than the power does: four cards in hand against two, and the
        // villain at 35 against 38.
        Assert.Equal(35, g.Villain.HitPoints);
        Assert.True(charge.IsInTrash);
    }

    [Fact]
    public void ResilientHidePreventsDamageOfOneAndHealsItsRhinocerosHeroAtTheStartOfItsTurn()
    {
        var g = new TestGame();
        g.Play("ResilientHide");
        g.Damage(g.Naturalist, 1);
        Assert.Equal(29, g.Naturalist.HitPoints);
        g.Damage(g.Naturalist, 2);
        g.Play("TheFormidableRhinoceros");
        // The rhinoceros only enters play after the damage, yet the heal at the turn start still
        // applies.
        g.RunTo("TheNaturalist", Phase.Start);
        Assert.Equal(28, g.Naturalist.HitPoints);
    }

    [Fact]
    public void ResilientHideHealsTheCardsOfAnotherTurnTakerThatHoldTheRhinocerosForm()
    {
        var g = new TestGame();
        g.Play("ResilientHide");
        Card brute = g.Play("StandInBrute");
        g.Damage(brute, 3);
        // The form is given twice, once to the villain turn taker and once to the brute card, and
        // the brute is healed at the villain's start.
        g.Helper.Give(new ActivateEffectStatusEffect(g.Villain.Owner, null, Rhinoceros));
        g.Helper.Give(new ActivateEffectStatusEffect(null, brute, Rhinoceros));
        g.RunTo("StandInVillain", Phase.Start);
        Assert.Equal(4, brute.HitPoints);
    }

    [Fact]
    public void PredatorsEyeMarksATargetUntilItsOwnersNextTurnAndTradesDrawsForDamage()
    {
        var g = new TestGame();
        g.Play("TheCunningCrocodile");
        g.Play("ThePredatorsEye");
        Assert.Equal(2, g.Hero("TheNaturalist").Hand.Cards.Count());
        Assert.Equal(38, g.Villain.HitPoints);
        // The marked villain takes one extra damage, so a 1-damage hit costs 2.
        g.Damage(g.Villain, 1);
        Assert.Equal(36, g.Villain.HitPoints);
        g.RunTo("TheNaturalist", Phase.Start);
        // The mark ends at The Naturalist's next turn start, and the same hit then costs 1.
        g.Damage(g.Villain, 1);
        Assert.Equal(35, g.Villain.HitPoints);
    }

    [Fact]
    public void PredatorsEyeDealsThreeWithoutDrawsAndItsBonusEndsWhenTheTargetLeavesPlay()
    {
        var g = new TestGame();
        g.Play("TheCunningCrocodile");
        Card henchman = g.Play("StandInHenchman");
        // Draws are declined and the henchman is chosen, so the card deals its damage without
        // drawing.
        g.GC.AnswerDecision = d =>
        {
            if (d is YesNoDecision draw && d.SelectionType == SelectionType.DrawCard) draw.Answer = false;
            if (d is SelectCardDecision select) select.SelectedCard = henchman;
        };
        g.Play("ThePredatorsEye");
        Assert.True(henchman.IsInTrash);
        // The mark's status effect ends once the marked henchman leaves play.
        Assert.Empty(g.GC.StatusEffects);
        Assert.Empty(g.Hero("TheNaturalist").Hand.Cards);
    }
}
