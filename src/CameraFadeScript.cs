/*
 * Covers the view of the camera it sits on with one colour while enabled: a quad just beyond the
 * near plane, as large as the view there, whose material takes the colour; its alpha sets how much
 * of the scene shows through.
 */
using System;
using UnityEngine;

public class CameraFadeScript : MonoBehaviour
{
	private Color _color;
	private GameObject _overlay;
	private Material _material;

	public Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			if (_material != null)
			{
				_material.color = value;
			}
		}
	}

	void Awake()
	{
		_material = new Material(Shader.Find("Sprites/Default"));
		_material.color = _color;

		var mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };

		_overlay = new GameObject("CameraFade");
		_overlay.layer = gameObject.layer;
		_overlay.transform.SetParent(transform, false);
		_overlay.AddComponent<MeshFilter>().mesh = mesh;
		_overlay.AddComponent<MeshRenderer>().sharedMaterial = _material;
		// Shown by OnEnable, which does not run while this component starts disabled.
		_overlay.SetActive(false);
	}

	void OnEnable()
	{
		_overlay.SetActive(true);
	}

	void OnDisable()
	{
		_overlay.SetActive(false);
	}

	void LateUpdate()
	{
		Camera cam = GetComponent<Camera>();
		float distance = cam.nearClipPlane + 0.01f;
		float height = cam.orthographic
			? 2f * cam.orthographicSize
			: 2f * distance * (float)Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		_overlay.transform.localPosition = new Vector3(0f, 0f, distance);
		_overlay.transform.localScale = new Vector3(height * cam.aspect, height, 1f);
	}
}
