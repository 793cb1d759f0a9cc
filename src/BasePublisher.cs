using UnityEngine;

/// <summary>
/// Holds the topic and type that BaseLaunch advertises on connect; subclasses set them in Start.
/// </summary>
public class BasePublisher : MonoBehaviour {

	[HideInInspector]
	public string topic;
	[HideInInspector]
	public string messageType;


}
