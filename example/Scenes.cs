using UnityEngine;

namespace Example
{
    /// <summary>
    /// What the scenes hold, built in code because no scene files ship: the engine's part of a
    /// level load.
    /// </summary>
    public static class Scenes
    {
        /// <summary>A child object on the path under parent (created as needed), holding T.</summary>
        public static T Add<T>(Transform parent, string path) where T : Component
        {
            GameObject go = Child(parent, path);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        public static GameObject Child(Transform parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                Transform found = parent == null ? null : parent.FindChild(name);
                if (found == null)
                {
                    found = new GameObject(name).transform;
                    found.parent = parent;
                }
                parent = found;
            }
            return parent.gameObject;
        }

        /// <summary>The popup manager with its dark mask and the popups the scene shows, each hidden under "Anchor".</summary>
        public static PopupManager Popups(params System.Action<Transform>[] popups)
        {
            var go = new GameObject("PopupManager");
            Transform anchor = Child(go.transform, "Anchor").transform;
            Add<UISprite>(anchor, "DarkMask").gameObject.SetActive(false);
            InformPopup(anchor);
            LoadingPopup(anchor);
            foreach (System.Action<Transform> build in popups)
                build(anchor);
            return go.AddComponent<PopupManager>();
        }

        public static T Popup<T>(Transform anchor, string name) where T : BasePopup
        {
            GameObject go = Child(anchor, name);
            go.SetActive(false);
            go.AddComponent<UIPanel>();
            return go.AddComponent<T>();
        }

        public static void InformPopup(Transform anchor)
        {
            var popup = Popup<InformPopup>(anchor, "InformPopup");
            popup.title = Add<UILabel>(popup.transform, "Title");
            popup.description = Add<UILabel>(popup.transform, "Description");
            popup.DecisionButton = Child(popup.transform, "DecisionButton");
            Add<UILabel>(popup.DecisionButton.transform, "ButtonYes/Label");
            Add<UILabel>(popup.DecisionButton.transform, "ButtonNo/Label");
            popup.OkButton = Child(popup.transform, "OkButton");
            Add<UILabel>(popup.OkButton.transform, "Label");
        }

        public static void LoadingPopup(Transform anchor)
        {
            var popup = Popup<LoadingPopup>(anchor, "LoadingPopup");
            for (int i = 0; i < 8; i++)
                Add<TweenScale>(popup.transform, "Progressbar/Wheel/Piece" + i);
        }

        /// <summary>
        /// The "Initialiser" scene: the start-up script, and one object that ScreenFlowManager keeps
        /// across levels, holding the network, request, token and scene-flow managers; and the
        /// ImmortalManager, which keeps itself and starts the store (PurchaseManager.InitStore); and the
        /// Facebook wrapper SocialFramework, which keeps itself too.
        /// </summary>
        public static void Initialiser()
        {
            var managers = new GameObject("NetworkManager");
            managers.AddComponent<WWWRequest>();
            managers.AddComponent<NetworkManager>();
            managers.AddComponent<TokenManager>();
            managers.AddComponent<ScreenFlowManager>();
            new GameObject("ImmortalManager").AddComponent<ImmortalManager>();
            new GameObject("SocialFramework").AddComponent<SocialFramework>();
            Popups();
            var initialiser = new GameObject("GameInitialiser").AddComponent<GameInitialiser>();
            initialiser.avatar_prefab_hax = Engine.Prefab("Avatar").AddComponent<Avatar>();
        }
    }
}
