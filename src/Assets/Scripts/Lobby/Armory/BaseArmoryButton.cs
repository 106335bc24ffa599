namespace Assets.Scripts.Lobby.Armory
{
    using System;

    using TMPro;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Button that holds and controls displaying a given armory item
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class BaseArmoryButton<TEnumType> : MonoBehaviour
    {
        /// <summary>
        /// The name text.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _nameText;

        /// <summary>
        /// The image.
        /// </summary>
        [SerializeField]
        private Image _image;

        /// <summary>
        /// The background image.
        /// </summary>
        [SerializeField]
        private Image _backgroundImage;

        /// <summary>
        /// The cached rect transform.
        /// </summary>
        private RectTransform _rectTransform;

        /// <summary>
        /// The clicked
        /// </summary>
        public event Action<TEnumType> Clicked;
        
        /// <summary>
        /// Gets the rect transform
        /// </summary>
        public RectTransform RectTransform
        {
            get
            {
                return this._rectTransform;
            }
        }

        /// <summary>
        /// Called from OnDestroy after Cleanup, so subclasses can drop their own subscriptions.
        /// </summary>
        protected abstract void OnDestroyInternal();

        /// <summary>
        /// Gets the image.
        /// </summary>
        protected UnityEngine.UI.Image Image
        {
            get
            {
                return this._image;
            }
        }

        /// <summary>
        /// Gets the name text.
        /// </summary>
        protected TextMeshProUGUI NameText
        {
            get
            {
                return this._nameText;
            }
        }

        /// <summary>
        /// Gets the background image.
        /// </summary>
        protected UnityEngine.UI.Image BackgroundImage
        {
            get
            {
                return this._backgroundImage;
            }
        }

        /// <summary>
        /// Gets the button type.
        /// </summary>
        protected TEnumType Type { get; private set; }

        /// <summary>
        /// The awake.
        /// </summary>
        protected virtual void Awake()
        {
            this._rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// The on destroy.
        /// </summary>
        private void OnDestroy()
        {
            // Cleanup calls the virtual SetClicked, so a subclass's version runs here during
            // destruction too.
            this.Cleanup();
            this.OnDestroyInternal();
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected abstract string GetName();

        /// <summary>
        /// Sets the clicked.
        /// </summary>
        /// <param name="isClicked">
        /// The is clicked.
        /// </param>
        public virtual void SetClicked(bool isClicked)
        {
        }

        /// <summary>
        /// Raises the clicked event with the button type
        /// </summary>
        public virtual void OnClicked()
        {
            // Raises Clicked with the type set by Setup; before Setup this is the default value.
            this.Clicked.SafeInvoke(this.Type, true);
        }

        /// <summary>
        /// The set data.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="imageSprite">
        /// The image sprite.
        /// </param>
        protected void SetData(TEnumType name, Sprite imageSprite)
        {
            this._image.sprite = imageSprite;
            // The name text is optional; a button without one only shows the sprite.
            if (this._nameText == null)
            {
                return;
            }

            this._nameText.text = this.GetName();
        }

        /// <summary>
        /// Method that updates all the variables on the selector  
        /// </summary>
        public void Setup(TEnumType id)
        {
            // Type is set before InternalSetup so subclasses can read it during setup.
            this.Type = id;
            this.InternalSetup(id);
        }

        /// <summary>
        /// The internal setup.
        /// </summary>
        /// <param name="id">The identifier</param>
        protected abstract void InternalSetup(TEnumType id);

        /// <summary>
        /// Method for handling cleanup on destroy
        /// </summary>
        public void Cleanup()
        {
            this.SetClicked(false);
            // Clearing Clicked drops the row's handler so a pooled button does not fire into an
            // old row.
            this.Clicked = null;
            this.InternalCleanup();
        }

        /// <summary>
        /// The internal cleanup.
        /// </summary>
        protected virtual void InternalCleanup()
        {
        }
    }
}
