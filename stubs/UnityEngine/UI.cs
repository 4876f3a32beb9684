// Stand-in for Unity's UI and events: UnityEngine.UI (Text, Image, Slider, Button, InputField, GridLayoutGroup,
// LayoutRebuilder), UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.SceneManagement, UnityEngine.Networking
// (UnityWebRequest over file:// and http) and TMPro's TextMeshProUGUI.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>A copy whose listeners on objects of a copied hierarchy point at their copies.</summary>
        internal UnityEventBase CloneFor(Func<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate d in listeners)
            {
                object target = map(d.Target);
                copy.listeners.Add(target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
            }
            return copy;
        }

        protected void Raise(params object[] args)
        {
            foreach (Delegate d in listeners.ToList()) d.DynamicInvoke(d.Method.GetParameters().Length == 0 ? null : args);
        }
    }

    /// <summary>The editor's wiring of a method without arguments to an event of any kind.</summary>
    public static class UnityEventTools
    {
        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => unityEvent.listeners.Add(call);
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => Raise();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => Raise(arg0);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene is destroyed and scene buildIndex is built.</summary>
        public static void LoadScene(int buildIndex) => Host.LoadScene(buildIndex);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal Download download;
        public string text => System.Text.Encoding.UTF8.GetString(download.bytes);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Download download;
        public override bool isDone => download.done;
    }

    public class UnityWebRequest : IDisposable
    {
        private string url;
        private Download download;

        public DownloadHandler downloadHandler { get; private set; }
        public bool isNetworkError => download != null && download.done && download.code == 0;
        public bool isHttpError => download != null && download.done && download.code >= 400;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            download = new Download(url);
            downloadHandler = new DownloadHandler { download = download };
            return new UnityWebRequestAsyncOperation { download = download };
        }

        /// <summary>
        /// Unity's Dispose frees the request's native resources. This one does nothing, so
        /// disposing leaves the download and its handler readable.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get => current;
            set => Set(value, true);
        }

        public void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, minValue, maxValue);
            if (clamped == current) return;
            current = clamped;
            if (sendCallback) onValueChanged.Invoke(clamped);
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
    }

    /// <summary>Places the active children left to right, top to bottom, in cells of cellSize.</summary>
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }

        /// <summary>
        /// Unity's grid lays itself out in every layout pass and honours padding, start corner,
        /// alignment and constraint. This stub places children only when
        /// ForceRebuildLayoutImmediate is called, ignores all those settings, and measures each row
        /// down from the parent's height.
        /// </summary>
        internal void Arrange()
        {
            var rect = (RectTransform)transform;
            int columns = Math.Max(1, (int)((rect.rect.width + spacing.x) / (cellSize.x + spacing.x)));
            int k = 0;
            foreach (Transform child in transform.children.Where(c => c.gameObject.activeSelf))
            {
                var childRect = (RectTransform)child;
                childRect.sizeDelta = cellSize;
                childRect.localPosition = new Vector3(k % columns * (cellSize.x + spacing.x), rect.rect.height - (k / columns + 1) * (cellSize.y + spacing.y));
                k++;
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Unity rebuilds every layout component under the root. This stub arranges only a
        /// GridLayoutGroup on the root object itself, and only while that grid is enabled.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            GridLayoutGroup grid = layoutRoot.GetComponent<GridLayoutGroup>();
            if (grid != null && grid.enabled) grid.Arrange();
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = string.Empty;
    }
}
