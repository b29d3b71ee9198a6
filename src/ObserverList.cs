/*
 * Keeps a fixed observed object and a list of Observer<T>. The no-argument NotifyObservers passes
 * that object to each observer's NotifyObserver. The named overload instead invokes a public
 * method by reflection, with the same rules as ObjObserverList.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

public class ObserverList<T> {

	private T observed;
	private List<Observer<T>> observerList = new List<Observer<T>>();

	public ObserverList(T observed) {
		this.observed = observed;
	}

	public void NotifyObservers() {

		foreach (Observer<T> observer in observerList) {
			observer.NotifyObserver(observed);
		}
	}

	public void NotifyObservers(string propertyName, object data) {
		NotifyObservers(propertyName, new object[] {data});
	}

	public void NotifyObservers(string propertyName, object[] data) {

		foreach (Observer<T> observer in observerList) {
			Type type = observer.GetType();
			// GetType returns the concrete observer class, so methods declared only on a subclass
			// of Observer<T> are found too.
			MethodInfo methodInfo = type.GetMethod(propertyName);
			if (methodInfo != null) {
				methodInfo.Invoke(observer, data);
			}
		}
	}

	/// <summary>
	/// Duplicates are allowed, and such an observer is notified once per entry. Remove deletes only
	/// the first matching entry.
	/// </summary>
	public void Add(Observer<T> observer) {
		observerList.Add(observer);
	}

	public void Remove(Observer<T> observer) {
		observerList.Remove(observer);
	}

	public static ObserverList<T> operator +(ObserverList<T> list, Observer<T> observer) {
		list.Add(observer);
		return list;
	}

	public static ObserverList<T> operator -(ObserverList<T> list, Observer<T> observer) {
		list.Remove(observer);
		return list;
	}
}
