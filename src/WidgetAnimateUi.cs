/*
 * Runs a queue of UI animation steps on a RectTransform one after another, driven by the pubsub
 * timePassed event rather than Update. PerformAnimation stores the queue, subscribes TimePassed
 * and starts the first step. Each TimePassed call stores the elapsed times and advances the
 * current enumerator, and the next step is dequeued when it finishes. Steps are dispatched by the
 * type of their payload to move, resize, callback or parallel enumerators, and the handler
 * unsubscribes once the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Animacja widgetu UI przesuwającego go lub zmieniająca mu wielkość.
	/// </summary>
	[ExecuteAlways]
	public class WidgetAnimateUi : MonoBehaviour
	{
		/// <summary>
		/// Wrapper whose data should hold one of the four step classes below; any other type is
		/// logged and skipped.
		/// </summary>
		public class AnimationData
		{
			public AnimationData(object data)
			{
				this.data = data;
			}

			public object data;
		}
		
		public class MoveAnimationData
		{
			public MoveAnimationData(Vector2 endPos, float animTime)
			{
				this.endPos = endPos;
				this.animTime = animTime;
			}

			public Vector2 endPos;
			public float animTime;
		}

		public class SizeAnimationData
		{
			public SizeAnimationData(Vector2 endSize, float animTime)
			{
				this.endSize = endSize;
				this.animTime = animTime;

				// NaN marks that the absolute endSize is used; the relative constructor sets a
				// finite factor and leaves endSize at zero.
				this.endSizeRel = float.NaN;
			}

			public SizeAnimationData(float endSizeRel, float animTime)
			{
				this.endSizeRel = endSizeRel;
				this.animTime = animTime;
			}

			public Vector2 endSize;
			public float endSizeRel;
			public float animTime;
		}

		public class DoSomethingAnimationData
		{
			public DoSomethingAnimationData(Action<WidgetAnimateUi> action)
			{
				this.action = action;
			}

			public DoSomethingAnimationData(IEnumerator enumeratorAction)
			{
				this.enumeratorAction = enumeratorAction;
			}

			public Action<WidgetAnimateUi> action;
			public IEnumerator enumeratorAction;
		}

		public class ParallelAnimationData
		{
			public ParallelAnimationData(AnimationData[] paralels)
			{
				this.paralels = paralels;
			}

			public AnimationData[] paralels;
		}

		protected Queue<AnimationData> animations;
		protected PubsubManager pubsub;
		protected IEnumerator currentEnumerator;

		protected RectTransform myTransform;
		protected float time;
		protected float unscaledTime;

		public void PerformAnimation(Queue<AnimationData> animations, PubsubManager pubsub)
		{
			this.animations = animations;
			this.pubsub = pubsub;

			myTransform = this.transform as RectTransform;

			// Removing the handler before adding it keeps a second PerformAnimation call from
			// subscribing it twice.
			pubsub.timePassed -= TimePassed;
			pubsub.timePassed += TimePassed;

			NextAnimation();
		}

		protected void TimePassed(float time, float unscaledTime)
		{
			this.time = time;
			this.unscaledTime = unscaledTime;
			// A step's first MoveNext only runs up to its first yield, so movement begins on the
			// tick after the step starts.
			if (!currentEnumerator.MoveNext())
			{
				// next animation.
				NextAnimation();
			}
		}

		protected void NextAnimation()
		{
			if (animations.Count == 0)
			{
				pubsub.timePassed -= TimePassed;
			}
			else
			{
				currentEnumerator = GetAnimationEnumerator(animations.Dequeue());
				if (currentEnumerator == null)
				{
					// A null enumerator comes from an unknown payload type, so that step is
					// dropped and the next one is tried at once.
					NextAnimation();
				}
			}
		}

		protected IEnumerator GetAnimationEnumerator(AnimationData animationData)
		{
			switch (animationData.data)
			{
				case MoveAnimationData move:
					return GetMoveAnimation(move);
				case SizeAnimationData scale:
					return GetScaleAnimation(scale);
				case DoSomethingAnimationData something:
					return GetDoSomethingAnimation(something);
				case ParallelAnimationData parallel:
					return DoParallelAnimation(parallel);
				default:
					Utils.LogException("Can't get animation from class " + animationData.data.GetType());
					break;
			}

			return null;
		}

		protected IEnumerator GetMoveAnimation(MoveAnimationData animData)
		{
			var startPos = myTransform.anchoredPosition;

			float currentTime = 0f;
			float completed = 0f;
			do
			{
				yield return null;
				// unscaledTime is the value stored by the latest TimePassed call, so progress
				// ignores time scaling. Example: with animTime 0.5 and ticks of 0.25, completed
				// reaches 1 on the second tick.
				currentTime += unscaledTime;
				completed = currentTime / animData.animTime;

				myTransform.anchoredPosition = Vector2.Lerp(startPos, animData.endPos, completed);
			} while (completed < 1f);

			yield return null;
		}

		protected IEnumerator GetScaleAnimation(SizeAnimationData animData)
		{
			var startSize = myTransform.sizeDelta;
			// Example: a sizeDelta of (200, 100) with endSizeRel 0.5 animates to (100, 50).
			var endSize = float.IsNaN(animData.endSizeRel) ? animData.endSize : startSize * animData.endSizeRel;

			float currentTime = 0f;
			float completed = 0f;
			do
			{
				yield return null;
				currentTime += unscaledTime;
				completed = currentTime / animData.animTime;

				myTransform.sizeDelta = Vector3.Lerp(startSize, endSize, completed);
			} while (completed < 1f);

			yield return null;
		}

		protected IEnumerator GetDoSomethingAnimation(DoSomethingAnimationData animData)
		{
			if (animData.action != null)
			{
				yield return null;

				// The action runs on the second tick, between two yields. An enumerator action is
				// then stepped once per tick until it ends.
				animData.action(this);

				yield return null;
			}

			var enumAction = animData.enumeratorAction;
			if (enumAction != null)
			{
				while (enumAction.MoveNext())
				{
					yield return null;
				}
			}
		}

		protected IEnumerator DoParallelAnimation(ParallelAnimationData animData)
		{
			// enumeratory zaczynają coś robić DOPIERO PO PIERWSZYM WYWOŁANIU MoveNext!
			var enums = animData.paralels.Select(x => GetAnimationEnumerator(x)).ToList();

			while (enums.Count > 0)
			{
				// Iterating backwards lets finished enumerators be removed without skipping the
				// next one, and the step ends when all of them have finished.
				for (var i = enums.Count - 1; i >= 0; --i)
				{
					if (!enums[i].MoveNext())
					{
						enums.RemoveAt(i);
					}
				}
				yield return null;
			}
		}
	}
}
