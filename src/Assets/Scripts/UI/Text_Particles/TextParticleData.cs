/*
 * Holds the inspector-editable settings for one text particle's animation: color, movement, scale
 * and lifetime. They are exposed through read-only properties that TextParticle reads at the start
 * of Play and on each tween step.
 */
using System;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.UI.Text_Particles
{
    [Serializable]
    public class TextParticleData
    {
        [HeaderAttribute("Color")]
        [SerializeField] private AnimationCurve _colorChange = AnimationCurve.Linear(0,0,1,1);
        [SerializeField] private Color32 _fromColor;
        [SerializeField] private Color32 _toColor;
        [SerializeField] private Color _outlineColor;

        [HeaderAttribute("Movement")]
        [SerializeField] private AnimationCurve _xMovementOverTime = AnimationCurve.Linear(0,0,1,1);
        [SerializeField] private AnimationCurve _yMovementOverTime = AnimationCurve.Linear(0,0,1,1);
        [SerializeField] private TweenEases.EaseType _movementEase = TweenEases.EaseType.linear;
        /// <summary>
        /// Screen-space offset reached when the movement curves reach 1; the default moves the
        /// label straight up by 50.
        /// </summary>
        [SerializeField] private Vector2 _targetDeltaPosition = new Vector2(0,50);
        
        [HeaderAttribute("Scale")]
        [SerializeField] private AnimationCurve _scaleCurve = AnimationCurve.Linear(0,0,1,1);
        [SerializeField] private Vector2 _targetScale = Vector2.one;

        [HeaderAttribute("General")]
        [SerializeField] private float _lifeTime = 2;

        public AnimationCurve ColorChange => _colorChange;

        public Color32 FromColor => _fromColor;

        public float LifeTime => _lifeTime;

        public TweenEases.EaseType MovementEase => _movementEase;

        public Color OutlineColor => _outlineColor;

        public AnimationCurve ScaleCurve => _scaleCurve;

        public Vector2 TargetDeltaPosition => _targetDeltaPosition;

        public Vector2 TargetScale => _targetScale;

        public Color32 ToColor => _toColor;

        public AnimationCurve XMovementOverTime => _xMovementOverTime;

        public AnimationCurve YMovementOverTime => _yMovementOverTime;
    }
}
