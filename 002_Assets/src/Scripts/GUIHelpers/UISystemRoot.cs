/*
 * Places its GameObject under the parent orthographic camera so that one local unit is one screen
 * pixel, with the origin at the top-left corner, +x to the right and +y downward. Only when that
 * camera is found does Start publish the object as the static root and set the transform. Update
 * repeats this after any screen resize.
 */
using UnityEngine;

public class UISystemRoot : MonoBehaviour
{

	// Use this for initialization
	void Start () 
	{
		if(transform.parent != null)
		{
			_camera = transform.parent.gameObject.GetComponent<Camera>();
			if(_camera != null && _camera.orthographic == false)
			{
				_camera = null;
				UnityEngine.Debug.LogError("Camera is not orthographic!");
			}
		}

		if( _camera == null )
		{
			UnityEngine.Debug.LogError("Could not resolve camera object. UIRoot should be placed under an orthogonal camera!");
		}
		else
		{
			_root = this.gameObject;

			UpdateTransform();
		}
	}

	private void UpdateTransform()
	{
		if(_camera != null)
		{
			// With orthographicSize 5 on a 1920x1080 screen, the scale is 10/1080 (about 0.00926)
			// and the position is (-8.89, 5, 0), the view's top-left corner.
			var screenRatio = 2.0f * _camera.orthographicSize / Screen.height;
			var screenRatioW = (float)Screen.width / (float)Screen.height;
			screenRatioW *= -_camera.orthographicSize;

			gameObject.transform.localPosition = new Vector3(screenRatioW, _camera.orthographicSize, 0);
			gameObject.transform.localRotation = Quaternion.identity;

			gameObject.transform.localScale = new Vector3(screenRatio, screenRatio, screenRatio); 
			gameObject.transform.localRotation = Quaternion.Euler(0,180,180) ;

			screenWidth = Screen.width;
			screenHeight = Screen.height;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(screenWidth != Screen.width || screenHeight != Screen.height)
		{
			UpdateTransform();
		}
	}

	int screenWidth;
	int screenHeight;
	
	private Camera _camera;
	
	private static GameObject _root = null;
	
	public static GameObject root
	{
		get
		{
			return _root;
		}
	}
}
