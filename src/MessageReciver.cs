/*
 * Serializable pair of a target MonoBehaviour and a method name; SendMessage calls that method by
 * name, with or without one argument, and does nothing until both are set.
 */
using UnityEngine;

[System.Serializable]
public class MessageReciver
{
	public MonoBehaviour target;
	public string methodName;
	
	public bool isValid { get { return target != null && !string.IsNullOrEmpty(methodName); } }
	public void SendMessage()
	{
		if (!isValid)
			return;
		target.SendMessage(methodName);
	}
	public void SendMessage(object value)
	{
		if (!isValid)
			return;
		target.SendMessage(methodName, value);
	}
}
