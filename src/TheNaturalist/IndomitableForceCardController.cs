using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	/// <summary>
	/// Ongoing card that reduces damage to the hero and redirects hero damage toward whoever holds
	/// the Rhinoceros form, tracking one redirect trigger per holder.
	/// </summary>
	public class IndomitableForceCardController : NaturalistCardController
	{
		private const string RedirectTriggerKey = "RedirectTriggerKey";
		/// <summary>
		/// Keyed by holder identifier so a holder gets at most one redirect trigger, and the same
		/// key finds it again for removal.
		/// </summary>
		private Dictionary<string, ITrigger> redirectTriggers;

		public override bool AllowFastCoroutinesDuringPretend
		{
			get
			{
				// Rhinoceros uses coroutines, which don't seem to be allowed during pretend mode,
				// even when doing fast pretends
				return !IsRhinoceros;
			}
		}

		public IndomitableForceCardController(Card card, TurnTakerController turnTakerController)
			: base(card, turnTakerController)
		{
			this.redirectTriggers = new Dictionary<string, ITrigger>();
		}

		public override void AddTriggers()
		{
			// The redirect triggers of an earlier stay in play went when the card left play.
			this.redirectTriggers.Clear();
			//Reduce damage dealt to your character card by 1.
			AddReduceDamageTrigger((Card c) => c == CharacterCard, 1);
			//At the start of your turn, destroy this card.
			AddStartOfTurnTrigger(tt => tt == TurnTaker, tt => this.DestroyCard(base.Card), TriggerType.DestroyCard);
		}

		public override IEnumerator Play()
		{
			// Triggers are added here as well as through the AddLastTriggers override, so a
			// Rhinoceros holder already present when the card is played is covered from the start.
			this.AddLastTriggers();
			yield return null;
		}

		public override void AddLastTriggers()
		{
			// If Rhinoceros would be active for someone, redirect their damage
			IEnumerable<TurnTaker> turnTakers = FindTurnTakersWhere(tt => CanActivateEffect(FindTurnTakerController(tt), RHINOCEROS));
			foreach (TurnTaker turnTaker in turnTakers)
			{
				AddRedirectTrigger(turnTaker, null);
			}

			IEnumerable<Card> cards = FindCardsWhere(c => CanActivateEffect(c, RHINOCEROS), false);
			foreach (Card card in cards)
			{
				AddRedirectTrigger(null, card);
			}

			// When the Formidable Rhinoceros enters play, redirect their damage
			AddTrigger<CardEntersPlayAction>(cep => cep.CardEnteringPlay.Identifier == "TheFormidableRhinoceros" &&
				cep.CardEnteringPlay.Location != null && cep.CardEnteringPlay.Location.IsPlayArea,
				cep => AddRedirectResponse(cep.CardEnteringPlay.Location.OwnerTurnTaker, null),
				TriggerType.AddTrigger, TriggerTiming.After);

			// When there's a form effect is added to someone/something, redirect their damage
			AddTrigger<AddStatusEffectAction>(se => se.StatusEffect is ActivateEffectStatusEffect &&
				(se.StatusEffect as ActivateEffectStatusEffect).EffectName == RHINOCEROS,
				se => AddRedirectResponse((se.StatusEffect as ActivateEffectStatusEffect).TurnTaker, (se.StatusEffect as ActivateEffectStatusEffect).Card),
				TriggerType.AddTrigger, TriggerTiming.After);

			// When the Formidable Rhinoceros leaves play, stop the redirection
			AddTrigger<DestroyCardAction>(dc => dc.CardToDestroy != null && dc.CardToDestroy.Card.Identifier == "TheFormidableRhinoceros" &&
				dc.CardToDestroy.Card.Owner != null,
				dc => RemoveRedirectResponse(dc.CardToDestroy.Card.Owner, null),
				TriggerType.RemoveTrigger, TriggerTiming.After);

			// When a form effect is expired from someone/something, stop the redirection
			AddTrigger<ExpireStatusEffectAction>(se => se.StatusEffect is ActivateEffectStatusEffect &&
				(se.StatusEffect as ActivateEffectStatusEffect).EffectName == RHINOCEROS,
				se => RemoveRedirectResponse((se.StatusEffect as ActivateEffectStatusEffect).TurnTaker, (se.StatusEffect as ActivateEffectStatusEffect).Card),
				TriggerType.RemoveTrigger, TriggerTiming.After);
		}

		private IEnumerator AddRedirectResponse(TurnTaker tt, Card card)
		{
			AddRedirectTrigger(tt, card);
			yield return null;
		}

		private IEnumerator RemoveRedirectResponse(TurnTaker tt, Card card)
		{
			RemoveRedirectTrigger(tt, card);
			yield return null;
		}

		/// <summary>
		/// Either tt or card must be non-null; tt takes precedence when both are given, and card is
		/// dereferenced only when tt is null.
		/// </summary>
		private void AddRedirectTrigger(TurnTaker tt, Card card)
		{
			string id;
			if (tt != null) { id = tt.Identifier; }
			else { id = card.PromoIdentifierOrIdentifier; }
			string thisKey = RedirectTriggerKey + id;

			// A second add for the same holder does nothing, so the entering-play and
			// status-effect triggers can both fire for one holder without doubling the redirect.
			if (!this.redirectTriggers.ContainsKey(thisKey))
			{
				// Damage already aimed at the holder itself is skipped, so it is never redirected
				// onto itself; a holder with several character cards has every hero target
				// checked.
				ITrigger redirectTrigger = this.AddTrigger<DealDamageAction>((DealDamageAction dd) => this.ActivateFormOngoing(RHINOCEROS, tt, card) &&
					dd.Target.IsHero && (card == null || dd.Target != card) && (tt == null || tt.HasMultipleCharacterCards || dd.Target != tt.CharacterCard),
					(DealDamageAction dd) => this.MaybeRedirectResponse(dd, tt, card),
					TriggerType.RedirectDamage, TriggerTiming.Before);

				// Copy the source of the form effect for the redirect
				CardController cc = FindCardController(card);
				if (tt != null)
				{
					if (!tt.HasMultipleCharacterCards)
					{
						cc = FindCardController(tt.CharacterCard);
					}
					// Get the bobble-head Sentinels when they have selected an instructions card
					else if (tt.Identifier == "TheSentinels")
					{
						Card sentinelsInstructions = FindCard("TheSentinelsInstructions");
						cc = FindCardController(sentinelsInstructions);
					}
				}
					
				if (cc != null)
				{
					// The associated card source lets the redirect count as coming from the form's
					// holder as well as from this card.
					redirectTrigger.CardSource.AddAssociatedCardSource(cc.GetCardSource());
				}

				this.redirectTriggers.Add(thisKey, redirectTrigger);
			}
		}

		private void RemoveRedirectTrigger(TurnTaker tt, Card card)
		{
			string id = "";
			if (tt != null) { id = tt.Identifier; }
			else { id = card.PromoIdentifierOrIdentifier; }
			string key = RedirectTriggerKey + id;
			// Removing a holder that has no trigger does nothing, so repeated expiry or
			// destruction events do no harm.
			if (this.redirectTriggers.ContainsKey(key))
			{
				ITrigger trigger = this.redirectTriggers[key];
				RemoveTrigger(trigger);
				this.redirectTriggers.Remove(key);
			}
		}

		private IEnumerator MaybeRedirectResponse(DealDamageAction dd, TurnTaker tt, Card card)
		{
			// Check to see if the user wants to activate the Rhinoceros effect path at all
			List<bool> storedResults = new List<bool>();
			IEnumerator e = base.ShouldActivateEffect(RHINOCEROS, storedResults);
			if (UseUnityCoroutines)
			{
				yield return base.GameController.StartCoroutine(e);
			}
			else
			{
				base.GameController.ExhaustCoroutine(e);
			}

			// An empty result counts as a refusal, so the damage goes ahead unchanged.
			if (storedResults.Count() > 0 && storedResults.First())
			{
				Card redirectTarget = null;

				// Determine what the damage should be redirected to
				if (tt != null)
				{
					if (!tt.HasMultipleCharacterCards)
					{
						// Redirect damage to heroes without choice when they have their own rules about how their damage works
						redirectTarget = tt.CharacterCard;
					}
					else
					{
						// Allow the player to choose for The Envoys and The Sentinels, since they have differing flop settings
						List<SelectCardDecision> storedTarget = new List<SelectCardDecision>();
						HeroTurnTakerController decisionMaker = null;

						if (tt.IsHero) { decisionMaker = FindHeroTurnTakerController(tt.ToHero()); }

						// The selection is not optional, so with any character cards a target is
						// chosen; if none comes back, redirectTarget stays null.
						e = base.GameController.SelectCard(decisionMaker,
							SelectionType.RedirectDamage, tt.CharacterCards, storedTarget, false, false);
					
						if (UseUnityCoroutines)
						{
							yield return base.GameController.StartCoroutine(e);
						}
						else
						{
							base.GameController.ExhaustCoroutine(e);
						}
						
						SelectCardDecision scd = storedTarget.FirstOrDefault();
						if (scd != null) { redirectTarget = scd.SelectedCard; }
					}
				}
				else if (card != null)
				{
					redirectTarget = card;
				}

				e = RedirectDamage(dd, redirectTarget, false);
				if (UseUnityCoroutines)
				{
					yield return base.GameController.StartCoroutine(e);
				}
				else
				{
					base.GameController.ExhaustCoroutine(e);
				}
			}
			yield break;
		}


	}
}
