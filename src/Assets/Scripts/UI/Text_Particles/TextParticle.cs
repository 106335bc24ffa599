/*
 * A pooled floating text label that plays one animation and then returns itself to its pool. The
 * pool hands itself over through Created. Play then fills in the text and settings, parents the
 * label and runs a 0-to-1 tween over the data's LifeTime. The tween's step callback moves, scales
 * and recolors the label, and its completion callback hides the label and recycles it. Play relies
 * on Created having run first, because completion recycles through the stored pool.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Text_Particles
{
    [RequireComponent(typeof(Text), typeof(Outline))]
    public class TextParticle : MonoBehaviour, IPoolableObject <TextParticle>
    {
        private Text _text;
        private Outline _outline;
        private RectTransform _transform;
        private Color _strokeColor;

        private ObjectPool<TextParticle> _ownerPool;
        private Vector3 _startingPosition;
        private TweenEases.EasingFunction _movementEasingFunction;
        private Transform _worldTransformToFollow;
        private TextParticleData _textParticleData;

        private void Awake()
        {
            _text = GetComponent<Text>();
            _outline = GetComponent<Outline>();
            _transform = GetComponent<RectTransform>();
            _text.horizontalOverflow = HorizontalWrapMode.Overflow;
            _text.verticalOverflow = VerticalWrapMode.Overflow;
        }
        
        public void Created(ObjectPool<TextParticle> pool)
        {
            _ownerPool = pool;
        }

        public IEnumerator Play(TextParticleData textParticleData, Transform container, TextParticleSystem owner, string text, Transform worldTransformToFollow = null)
        {
            _textParticleData = textParticleData;
            transform.SetParent(container, false);
            gameObject.SetActive(true);
            // The owning system's screen position is the origin of the motion unless a world
            // transform is followed.
            _startingPosition = owner.RectTransform.position;
            _text.text = text;
            // Copied so that only its alpha is changed per step while the data's color stays
            // intact.
            _strokeColor = _textParticleData.OutlineColor;
            _movementEasingFunction = TweenEases.GetEasingFunction(_textParticleData.MovementEase);
            _worldTransformToFollow = worldTransformToFollow;
            yield return FastTween.Tween(0, 1, _textParticleData.LifeTime, OnTweenTimeChanged, TweenEases.EaseType.linear, OnTweenComplete, false);
        }

        private void OnTweenComplete()
        {
            gameObject.SetActive(false);
            // Moved back under the pool's container before recycling, so it leaves the container
            // it played in.
            transform.SetParent(_ownerPool.Container, false);
            
            _ownerPool.Recycle(this);
        }

        private void OnTweenTimeChanged(float currentValue)
        {
            // Only the movement uses the eased time; scale and color below read the raw linear
            // value.
            float easedTime = Mathf.Clamp01(_movementEasingFunction(0, 1, currentValue));
            if (_worldTransformToFollow != null)
            {
                // When following a world object, the origin is recomputed every step through the
                // main camera, so the label tracks the object as it moves.
                _startingPosition = Camera.main.WorldToScreenPoint(_worldTransformToFollow.position);
            }

            // Offset is curve value × target delta; with the default linear Y curve and a delta of
            // (0, 50), an eased time of 0.5 puts the label 25 units above the origin.
            _transform.position = new Vector3(_startingPosition.x + _textParticleData.XMovementOverTime.Evaluate(easedTime) * _textParticleData.TargetDeltaPosition.x,
                _startingPosition.y + _textParticleData.YMovementOverTime.Evaluate(easedTime) * _textParticleData.TargetDeltaPosition.y, _transform.position.z);
            _text.rectTransform.localScale = _textParticleData.TargetScale * _textParticleData.ScaleCurve.Evaluate(currentValue);
            Color color = Color.Lerp(_textParticleData.FromColor, _textParticleData.ToColor, _textParticleData.ColorChange.Evaluate(currentValue));
            _text.color = color;
            // The outline fades with the text: outline alpha × text alpha, e.g. 1 × 0.5 = 0.5.
            _strokeColor.a = _textParticleData.OutlineColor.a * color.a;
            _outline.effectColor = _strokeColor;
        }
    }
}
