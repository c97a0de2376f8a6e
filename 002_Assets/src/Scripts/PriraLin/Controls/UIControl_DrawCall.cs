/*
 * Turns a subtree of controls into one Unity mesh drawn by its own GameObject. RebuildMesh walks
 * the subtree and lets each visible drawable append quads to shared vertex lists, then writes them
 * into the mesh. Changes only set the dirty flag, and the next Update rebuilds the mesh; Rebuild
 * does it at once. The GameObject, its material and both meshes are created lazily when first
 * needed and destroyed in OnRemove. Position, parent and layer follow the control tree.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Owns a GameObject with a mesh and a material, and batches the drawables below it into that mesh.
	/// </summary>
	public class UIControl_DrawCall : UIControl_Container, IUIRenderCall
	{
		GameObject gameObject;
		MeshFilter meshFilter;
		MeshRenderer meshRenderer;
		Material _uniqueMaterial;
		/// <summary>
		/// Starts true so the first Update after construction builds a mesh.
		/// </summary>
		bool dirty = true;
		/// <summary>
		/// Picks which of meshA and meshB the next rebuild fills; it flips on every rebuild, so
		/// consecutive rebuilds alternate between the two meshes.
		/// </summary>
		bool useMeshB;

		public Mesh meshA;
		public Mesh meshB;

		/// <summary>
		/// Reused buffers: RebuildMesh clears them each time instead of allocating new lists.
		/// </summary>
		UIVEList<Vector3> vertices = new UIVEList<Vector3>();
		UIVEList<Vector2> uvs = new UIVEList<Vector2>();
		UIVEList<int> indices = new UIVEList<int>();
		UIVEList<Color> colors = new UIVEList<Color>();

		/// <summary>
		/// Lets callers test for the object without GetGameObject creating it.
		/// </summary>
		public bool hasGameObject
		{
			get { return gameObject != null; }
		}

		/// <summary>
		/// Creates the GameObject on first call, named "DrawCall" plus "_" and the id when there is
		/// one, with the unique material, parent and position applied before it is returned.
		/// </summary>
		public GameObject GetGameObject()
		{
			if (gameObject == null)
			{
				gameObject = new GameObject("DrawCall" + (id != null ? "_" + id : ""));
				meshFilter = gameObject.AddComponent<MeshFilter>();
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = uniqueMaterial;
				ParentGameObject();
				ForceUpdateGameObjectPosition();
			}
			return gameObject;
		}

		void ParentGameObject()
		{
			GameObject parentObject = FindBestParentGameObject();
			if (gameObject != null && parentObject != null)
			{
				gameObject.transform.parent = parentObject.transform;
				// Copies the parent's layer so this object renders on the same layer.
				gameObject.layer = parentObject.layer;
			}
		}

		public UITextureAtlas atlas
		{
			get { return info != null && info.atlasId != null ? UISystem.GetTextureAtlas(info.atlasId) : null; }
		}

		public Texture texture
		{
			get
			{
				UITextureAtlas a = atlas;
				return a != null ? a.texture : null;
			}
		}

		public Material sharedMaterial
		{
			get
			{
				Material m = null;
				if (info != null && info.materialPath != null)
				{
					m = UIMaterialCache.Get(info.materialPath);
				}
				if (m == null)
				{
					// Fallback when no cached material is found: a fresh material using
					// forceShader if set, else "UITransparent".
					m = new Material(Shader.Find(info != null && info.forceShader != null ? info.forceShader : "UITransparent"));
				}
				return m;
			}
		}

		/// <summary>
		/// Built once per draw call as a copy of sharedMaterial, so setting its texture or shader
		/// never changes the cached material.
		/// </summary>
		public Material uniqueMaterial
		{
			get
			{
				if (_uniqueMaterial == null)
				{
					_uniqueMaterial = new Material(sharedMaterial);
					Texture t = texture;
					// A customTexture path replaces the atlas texture for this draw call.
					if (info != null && info.customTexture != null)
					{
						t = Resources.Load(info.customTexture) as Texture;
					}
					if (t != null)
					{
						_uniqueMaterial.mainTexture = t;
					}
					if (info != null && info.forceShader != null)
					{
						_uniqueMaterial.shader = Shader.Find(info.forceShader);
					}
				}
				return _uniqueMaterial;
			}
		}

		public void ForceShader(string shaderName)
		{
			uniqueMaterial.shader = Shader.Find(shaderName);
		}

		/// <summary>
		/// Defers the rebuild to the next Update, so several changes in one frame cost one rebuild.
		/// </summary>
		public void MarkDirty()
		{
			dirty = true;
		}

		public void Rebuild()
		{
			dirty = true;
			RebuildMesh();
		}

		public override void OnAdd()
		{
			base.OnAdd();
			if (gameObject != null)
			{
				ParentGameObject();
			}
			else
			{
				GetGameObject();
			}
			// Ensures the next Update rebuilds the mesh for the new place in the tree.
			dirty = true;
		}

		public override void OnRemove()
		{
			base.OnRemove();
			if (gameObject != null)
			{
				GameObject.Destroy(gameObject);
				// Nulling the fields lets a later OnAdd or GetGameObject create fresh objects.
				gameObject = null;
			}
			if (meshA != null)
			{
				Object.Destroy(meshA);
				meshA = null;
			}
			if (meshB != null)
			{
				Object.Destroy(meshB);
				meshB = null;
			}
		}

		public override void Update()
		{
			base.Update();
			UpdateGameObjectPosition();
			if (dirty)
			{
				RebuildMesh();
			}
		}

		public override void Reposition()
		{
			base.Reposition();
			// Moving this control shifts the origin that drawables subtract in ComputeRenderRect,
			// so their vertices must be regenerated.
			dirty = true;
		}

		/// <summary>
		/// Collects the vertex data of the visible drawables under this draw call (not those under nested draw calls) into the mesh.
		/// </summary>
		void RebuildMesh()
		{
			// Cleared first, so a MarkDirty raised while drawables emit geometry leads to another
			// rebuild.
			dirty = false;
			vertices.Clear();
			uvs.Clear();
			indices.Clear();
			colors.Clear();
			// Read once, and every drawable in this rebuild receives the same texture.
			Texture t = texture;
			Accept((UIControl c, int depth) =>
			{
				if (!c.visible)
				{
					return VisitResult.SkipBranch;
				}
				// A nested draw call batches its own subtree into its own mesh, so it and its
				// children are left out here.
				if (c != this && c is UIControl_DrawCall)
				{
					return VisitResult.SkipBranch;
				}
				UIControl_Drawable d = c as UIControl_Drawable;
				if (d != null)
				{
					d.Draw(t, vertices, uvs, indices, colors);
				}
				return VisitResult.Continue;
			});

			Mesh mesh;
			if (useMeshB)
			{
				if (meshB == null)
				{
					meshB = new Mesh();
				}
				mesh = meshB;
			}
			else
			{
				if (meshA == null)
				{
					meshA = new Mesh();
				}
				mesh = meshA;
			}
			useMeshB = !useMeshB;
			// Clearing before assigning keeps Unity from checking the old triangle indices against
			// a shorter new vertex array; triangles are set last for the same reason.
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.colors = colors.ToArray();
			mesh.triangles = indices.ToArray();
			// Ensures meshFilter exists before the mesh is assigned.
			if (gameObject == null)
			{
				GetGameObject();
			}
			meshFilter.sharedMesh = mesh;
		}

		public void UpdateGameObjectPosition()
		{
			// Writes the transform only when the computed position differs;
			// ForceUpdateGameObjectPosition writes unconditionally.
			if (gameObject != null && gameObject.transform.localPosition != CalcGameObjectPosition())
			{
				ForceUpdateGameObjectPosition();
			}
		}

		Vector3 CalcGameObjectPosition()
		{
			Vector2 p = ComputeGameObjectPosition();
			return new Vector3(p.x, p.y, CalcZOffset());
		}

		public void ForceUpdateGameObjectPosition()
		{
			if (gameObject != null)
			{
				gameObject.transform.localPosition = CalcGameObjectPosition();
			}
		}

		/// <summary>
		/// Re-applies the offset/align of the given info and moves the GameObject there.
		/// </summary>
		public void SetPositionFromInfo(UIControlInfo info)
		{
			Reposition();
			ForceUpdateGameObjectPosition();
		}

		/// <summary>
		/// Creates the GameObject if needed, reuses its Animation component, and registers the clip
		/// under its resource path as the clip name before playing it.
		/// </summary>
		public Animation AttachAnimation(string clipResourcePath)
		{
			AnimationClip clip = Resources.Load(clipResourcePath) as AnimationClip;
			GameObject go = GetGameObject();
			Animation anim = go.GetComponent<Animation>();
			if (anim == null)
			{
				anim = go.AddComponent<Animation>();
			}
			anim.AddClip(clip, clipResourcePath);
			anim.Play(clipResourcePath);
			return anim;
		}

		public void DetachAllAnimations()
		{
			// Does nothing when no GameObject exists yet.
			Animation anim = gameObject != null ? gameObject.GetComponent<Animation>() : null;
			if (anim != null)
			{
				anim.Stop();
				Object.Destroy(anim);
			}
		}
	}
}
