/*
 * Base for notifications that show one category panel chosen from typed data. Start hides every
 * listed category container, reads data of type T from this object's UIContainer and passes it to
 * the subclass's PopulateCategoryContainer. That method looks up a child panel by name and shows
 * it.
 */
using UnityEngine;

public abstract class UIAbstractCategoricalNotification<T> : MonoBehaviour {

    public UIContainer[] NotificationContainers;

    protected T _data;
    

	protected void Start () {
        HideAllCategoryContainers();

        T data = GetData();
        if (data == null) {
            Debug.LogWarning("UIAbstractCategoricalNotification: no data received");
            return;
        }

        PopulateCategoryContainer(data);
	}

    protected abstract void PopulateCategoryContainer(T data);

    protected T GetData() {
        if (_data == null) {
            // The cast throws if the container's Data is not a T. A null Data leaves the cache
            // empty, so the next call reads it again.
            _data = (T)transform.GetComponent<UIContainer>().Data;
        }

        return _data;
    }

    protected void CloseNotificationCenter() {
        UINotificationInfoContainer.Close(); 
    }

    protected void HideAllCategoryContainers() {
        if (NotificationContainers == null) {
            return;
        }

        foreach (UIContainer container in NotificationContainers) {
            HideCategoryContainer(container);
        }
    }

    protected UIContainer GetCategoryContainer(string categoryName) {
        // FindChild takes a child name or path. A missing child, or one without a UIContainer,
        // yields null with a warning, so callers must check the result.
        Transform categoryTransform = transform.FindChild(categoryName);
        UIContainer container = categoryTransform != null ? categoryTransform.GetComponent<UIContainer>() : null;
        if (container == null) {
            Debug.LogWarning("Could not find notification category " + categoryName);
        }
        return container;
    }

    protected void ShowCategoryContainer(UIContainer container) {
        container.enabled = true;
        container.SetDisplay(true);
    }

    protected void HideCategoryContainer(UIContainer container) {
        container.enabled = false;
        container.SetDisplay(false);
    }
}
