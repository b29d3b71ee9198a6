/// <summary>
/// Generic observer callback: NotifyObserver receives the observed object of type T.
/// </summary>
public interface Observer<T>
{
    void NotifyObserver(T observed);
}
