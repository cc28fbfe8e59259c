/*
 * Stand-in for DOTween, written from what src/ and the example call. A tween here animates
 * nothing: it only keeps the update callback, and AdvanceFrame plays DOTween's engine part by
 * firing it once per frame.
 */
namespace DG.Tweening {
    public delegate void TweenCallback();

    public class Tween {
        TweenCallback onUpdate;
        public Tween OnUpdate(TweenCallback action) {
            onUpdate = action;
            return this;
        }
        public void AdvanceFrame() {
            if (onUpdate != null)
                onUpdate();
        }
    }
}
