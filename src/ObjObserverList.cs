/*
 * Notifies arbitrary objects by reflection. NotifyObservers looks up a public method whose name
 * equals propertyName on each observer's runtime type and invokes it with the given arguments.
 * Observers without that method are skipped.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

public class ObjObserverList {

	private List<Object> observerList = new List<Object>();

	public ObjObserverList() {
	}

	public void NotifyObservers(string propertyName) {
		// Passes one null argument, so the target method must take exactly one parameter.
		// Otherwise Invoke throws TargetParameterCountException.
		NotifyObservers(propertyName, null);
	}

	public void NotifyObservers(string propertyName, object data) {
		NotifyObservers(propertyName, new object[] {data});
	}

	public void NotifyObservers(string propertyName, object[] data) {

		foreach (object observer in observerList) {
			Type type = observer.GetType();
			// An overloaded method name throws AmbiguousMatchException here. Adding or removing
			// observers inside a handler throws InvalidOperationException from the foreach.
			MethodInfo methodInfo = type.GetMethod(propertyName);
			if (methodInfo != null) {
				methodInfo.Invoke(observer, data);
			}
		}
	}

	public void Add(object observer) {
		observerList.Add(observer);
	}

	public void Remove(object observer) {
		observerList.Remove(observer);
	}

	/// <summary>
	/// Both operators change the list in place and return the same instance.
	/// </summary>
	public static ObjObserverList operator +(ObjObserverList list, object observer) {
		list.Add(observer);
		return list;
	}

	public static ObjObserverList operator -(ObjObserverList list, object observer) {
		list.Remove(observer);
		return list;
	}
}
