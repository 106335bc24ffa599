/*
 * Holds the settings of one promotional popup: its id, image locations, button positions and the
 * type-dependent target such as an external url, in-game redirection, store package or button
 * text. It has no logic, and unset strings and references stay null.
 */
using System;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.UI.PromotionalPopup
{
    [Skip]
    public class PromotionalPopupData
    {
        public String Id { get; set; }
        public String BackgroundImageUrl { get; set; }
        public String ButtonImageUrl { get; set; }
        public Vector2 CloseButtonPosition { get; set; }
        public Vector2 ConfirmButtonPosition { get; set; }

        // Optional depending on the type
        public PromotionalPopupType Type { get; set; }
        public String ExternalUrl { get; set; }
        public InGameRedirectionType RedirectionType { get; set; }
        public IapStorePackageData IapData { get; set; }
        public String ButtonText { get; set; }
    }
}
