using UnityEngine;
using UnityEngine.UI;

public class WebCamera : MonoBehaviour {
    public RawImage rawimage;
    WebCamTexture webcamTexture;
	// Use this for initialization
	void Start () {
        // Asks for 640x480 at 30 fps; the device may give a different mode.
        webcamTexture = new WebCamTexture(640, 480,30);
        rawimage.texture = webcamTexture;
        // Set on both the texture and the material, so the feed shows whichever the RawImage uses.
        rawimage.material.mainTexture = webcamTexture;
        webcamTexture.Play();
    }
	
	void OnDestroy () {
        // Releases the camera device, which stays open while the texture plays.
        if (webcamTexture != null) webcamTexture.Stop();
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
