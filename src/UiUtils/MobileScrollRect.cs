/*
 * A ScrollRect whose mobile drags are scaled by a sensitivity factor and whose release speed comes
 * from recent content motion. OnBeginDrag decides whether the drag is a mobile one and starts
 * sampling. OnDrag feeds the base a virtual pointer position that moves sensitivity times faster
 * than the finger and records samples. OnEndDrag replaces the inertia velocity with one computed
 * from the samples in the last 0.08 s. Other drags go straight to the base behaviour.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UiUtils
{
    public class MobileScrollRect : ScrollRect
    {
        /// <summary>
        /// Kept at 1 or more by the inspector. For example, 2 makes a 10 pixel finger move scroll
        /// as if it were 20 pixels.
        /// </summary>
        [SerializeField, Min(1f)] private float mobileDragSensitivity = 1f;
        private const double VelocitySampleWindow = 0.08;
        /// <summary>
        /// Content positions with unscaled timestamps. This window holds the samples from which the
        /// release velocity is taken.
        /// </summary>
        private readonly Queue<DragSample> Samples = new Queue<DragSample>();
        private Vector2 PreviousPointerPosition { get; set; }
        private Vector2 ScaledPointerPosition { get; set; }
        private bool IsMobileDrag { get; set; }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            IsMobileDrag = PlatformTool.IsMobile &&
                           eventData.button == PointerEventData.InputButton.Left &&
                           this.IsActive() &&
                           this.content != null;
            Samples.Clear();
            PreviousPointerPosition = ScaledPointerPosition = eventData.position;
            if (IsMobileDrag)
            {
                RecordDragSample();
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!IsMobileDrag)
            {
                base.OnDrag(eventData);
                return;
            }

            var actualPointerPosition = eventData.position;
            ScaledPointerPosition += (actualPointerPosition - PreviousPointerPosition) * mobileDragSensitivity;
            PreviousPointerPosition = actualPointerPosition;
            // The base sees the scaled position, but the real position is restored in finally even
            // if the base throws. This keeps the event data correct for other handlers, and
            // PreviousPointerPosition keeps tracking the real finger.
            eventData.position = ScaledPointerPosition;
            try
            {
                base.OnDrag(eventData);
            }
            finally
            {
                eventData.position = actualPointerPosition;
            }
            RecordDragSample();
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            if (IsMobileDrag && inertia)
            {
                // The base's own velocity is cleared first, so with fewer than two samples a
                // mobile drag ends with no inertia.
                velocity = Vector2.zero;
            }
            if (IsMobileDrag && inertia && Samples.Count > 1)
            {
                var oldest = Samples.Peek();
                DragSample newest = default;
                foreach (var sample in Samples)
                {
                    newest = sample;
                }

                // Velocity runs from the oldest to the newest sample. For example, 40 units over
                // 0.04 s gives 1000 units per second. The elapsed time is at least one frame,
                // which avoids dividing by a near-zero span.
                var elapsedTime = Math.Max(newest.Time - oldest.Time, Time.unscaledDeltaTime);
                // If the newest sample is older than the window, the finger was held still before
                // release, so no inertia is given.
                velocity = elapsedTime > 0.001 && (Time.unscaledTimeAsDouble - newest.Time <= VelocitySampleWindow)
                    ? (newest.Position - oldest.Position) / (float)elapsedTime
                    : Vector2.zero;
            }

            IsMobileDrag = false;
            Samples.Clear();
        }

        /// <summary>
        /// Clears the drag state so that a drag cut short by disabling does not leave stale
        /// samples.
        /// </summary>
        protected override void OnDisable()
        {
            IsMobileDrag = false;
            Samples.Clear();
            base.OnDisable();
        }

        private void RecordDragSample()
        {
            var now = Time.unscaledTimeAsDouble;
            // Drops samples older than the window but always keeps at least one, so a slow drag
            // still has a start point.
            while (Samples.Count > 1 && now - Samples.Peek().Time > VelocitySampleWindow)
            {
                Samples.Dequeue();
            }

            Samples.Enqueue(new DragSample { Time = now, Position = content.anchoredPosition });
        }

        private struct DragSample
        {
            public double Time;
            public Vector2 Position;
        }
    }
}
