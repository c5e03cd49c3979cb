/*
 * Base behaviour for objects placed on a track. At Start it either snaps a newly spawned object
 * onto the track surface or checks one placed by hand, removes it through ObjectManager when the
 * spot is invalid, and records how far along the main circuit it sits. Placement uses a ray search
 * around the object, overlap tests on its occupation colliders and track-part rules, and the
 * editor move flow reuses it through OnStopMoving. While the object is selected, outlined mesh
 * clones replace its renderers. Visibility runs through a four-state culling machine that
 * SetCullingVisibility starts and FixedUpdate advances.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract partial class ObjectBase : KartMonoBehaviour
{
 		public const float START_RANGE = 1.5f;
 		private const float MIN_DIST = 0.1f;
 		private const float SPEED = 3.0f;
 		public int id;
 		public Texture icon;
 		public Transform visual;
 		[ReadOnly]
 		public Vector3 targetPosition;
 		public ObjectType type;
 		/// <summary>
 		/// Full culling switches the whole GameObject. Any other type switches only the visual
 		/// child while the game is running.
 		/// </summary>
 		public ObjectCullingType cullingType;
 		public float trackDistance;
 		public float trackDistanceFromStart;
 		public Renderer[] meshes;
 		/// <summary>
 		/// Boxes marking the space the object claims. They are shown only while the object is
 		/// selected. A null array makes VerifyCollisions and VerifyPositionInGround pass.
 		/// </summary>
 		public Collider[] occupationsCols;
 		public ObjectFadeEffect m_fadeInEffect;
 		public ObjectFadeEffect m_fadeOutEffect;
 		/// <summary>
 		/// Preview objects skip the placement search and the validation in Start.
 		/// </summary>
 		internal bool isPreview;
 		internal float closestKartDistance;
 		
 		internal ObjectEntity Entity { get; private set; }
 		
 		protected GameObject outLineContainer;
 		private Material[] selectedEffectMaterials;
 		/// <summary>
 		/// Objects start Active, so the first SetCullingVisibility(true) does nothing and only a
 		/// hide starts a fade.
 		/// </summary>
 		protected ObjectCullingState m_cullingState = ObjectCullingState.Active;
 		
 		protected static Color SelectedValidColor { get { return new Color(0.0f, 1.0f, 0.0f, 0.5f); } }
 		protected static Color SelectedInvalidColor { get { return new Color(1.0f, 0.0f, 0.0f, 0.5f); } }
 		
 		public bool IsAnimatorAvailable(Animator anim)
 		{
 				return anim != null && anim.isActiveAndEnabled;
 		}
 		
 		protected virtual void Awake()
 		{
 				// Occupation boxes stay hidden until OnSelected shows them.
 				ShowOccupationArea(false);
 		}
 		protected virtual void Start()
 		{
 				bool isValidPosition = true;
 				if (!isPreview)
 				{
 						// An identity rotation is taken as not yet placed, so the object is
 						// snapped with spawn orientation. Any other rotation is kept and only
 						// checked, and the collision test is limited to track-part rules.
 						if (transform.rotation.Equals(Quaternion.identity))
 						{
 								isValidPosition = SetSpawnTransform(true);
 						}
 						else
 						{
 								//manual placement on editor
 								Vector3 position, normal;
 								isValidPosition = IdentifyCorrectTransform(out position, out normal);
 								isValidPosition &= VerifyCollisions(true);
 						}
 				}
 				if (!isValidPosition)
 						ObjectManager.RemoveObject(TrackBehaviour.instance, this);
 						
 				SetProgressInTrack();
 				
 				// Each else pairs with the inner cullingType test, so a missing effect is skipped.
 				// Full culling animates the whole transform and the other type only the visual,
 				// matching what EnterCullingState turns on and off.
 				if (m_fadeInEffect)
 						if (cullingType == ObjectCullingType.Full)
 								m_fadeInEffect.Init(transform);
 						else
 								m_fadeInEffect.Init(visual);
 				if (m_fadeOutEffect)
 						if (cullingType == ObjectCullingType.Full)
 								m_fadeOutEffect.Init(transform);
 						else
 								m_fadeOutEffect.Init(visual);
 		}
 		protected virtual void Update()
 		{
 		}
 		protected virtual void FixedUpdate()
 		{
 				// With Full culling the object is inactive while Inactive and gets no FixedUpdate.
 				// Showing it again must therefore come from a caller through EnableObject or
 				// SetCullingVisibility.
 				UpdateCulling(Time.fixedDeltaTime);
 		}
 		public virtual void RemoveObject()
 		{
 		}
 		
 		//distance
 		private void SetProgressInTrack()
 		{
 				// On failure the error is logged and both distances keep their previous values.
 				WaypointSegment res = TrackBehaviour.GetRoutePointInMainCircuit(transform.position);
 				if (res == null)
 				{
 						Debug.LogError(string.Format("No route found for object {0} at {1}", name, transform.position));
 						return;
 				}
 				trackDistance = res.Distance;
 				trackDistanceFromStart = res.DistanceFromStart;
 		}
 		public virtual bool IsEnabled()
 		{
 				// Under Visual culling the root stays active, so only the visual child reflects
 				// visibility.
 				if (cullingType == ObjectCullingType.Visual)
 						return visual != null && visual.gameObject.activeSelf;
 				return gameObject.activeSelf;
 		}
 		public virtual void DisableObject()
 		{
 				SetCullingVisibility(false);
 		}
 		public virtual void EnableObject()
 		{
 				SetCullingVisibility(true);
 		}
 		
 		//transform
 		internal virtual bool SetSpawnTransform(bool isSpawn)
 		{
 				//make sure rotation is base
 				transform.rotation = Quaternion.identity;
 				
 				// SetRotation replaces the identity rotation set above only when a surface is
 				// found. Otherwise the object stays at identity and is not moved.
 				Vector3 position, normal;
 				bool validPosition = IdentifyCorrectTransform(out position, out normal);
 				
 				if (!validPosition)
 						return false;
 						
 				SetRotation(normal, isSpawn);
 				SetObjectPosition(position);
 				return true;
 		}
 		private bool IdentifyCorrectTransform(out Vector3 position, out Vector3 normal)
 		{
 				// Casts a short ray along each direction and keeps the nearest acceptable hit as
 				// position and normal. Each ray starts 0.3125 behind the object and is 1.25 long,
 				// so it spans from 0.3125 behind to 0.9375 past the object's position. Returns
 				// false with zero outputs when no hit is accepted.
 				var directions = Vector3Utils.AllDirectionsWithDiagonal();
 				RaycastHit hit = new RaycastHit();
 				
 				// Nearest center-circuit waypoint. Its Up is the reference for accepting surfaces
 				// that are not ground.
 				WaypointEntity right = TrackBehaviour.instance.circuit.centerCircuit.ClosestPoint(transform.position);
 				
 				// Objects on the RaceableObject layer test against a different mask than all
 				// others.
 				int raycastMask = gameObject.layer == LayerManager.RaceableObject ? LayerManager.NoObjectReceableMask : LayerManager.RaceableMask;
 				position = normal = Vector3.zero;
 				
 				// The first child collider is switched off during the search so rays skip the
 				// object itself, and it is switched back on afterwards.
 				Collider col = GetComponentInChildren<Collider>();
 				if (col)
 						col.enabled = false;
 						
 				for (int i = 0; i < directions.Length; i++)
 				{
 						Ray currRay = new Ray(transform.position - directions[i] * 0.3125f, directions[i]);
 						RaycastHit currHit = new RaycastHit();
 						float LENGTH = 1.25f;
 						if (OnWheelsPhysics.Raycast(currRay, out currHit, LENGTH, raycastMask))
 						{
 								// A distance of 0 means no hit yet, so the first accepted hit is
 								// kept and later hits replace it only if they are closer.
 								if (hit.distance == 0 || hit.distance > currHit.distance)
 								{
 										if (currHit.collider.tag == TagManager.Ground)
 										{
 												Ray currRayExtra = new Ray(transform.position + currHit.normal * 0.125f, currHit.normal);
 												RaycastHit currHitExtra = new RaycastHit();
 												// Ground counts only inside the track occupation
 												// offset, and only if no track-part mesh lies within
 												// 2.5 units along the normal from 0.125 off the
 												// object. This rejects spots under a track part.
 												if (TrackOccupation.IsInOffset(currHit.point) &&
 													!OnWheelsPhysics.Raycast(currRayExtra, out currHitExtra, 2.5f, LayerManager.TrackPartMeshMask)
 												)
 														hit = currHit;
 										}
 										else if (Vector3.Dot(right.Up, currHit.normal) > 0.8f)
 										{
 												// Other surfaces count only if the dot with the
 												// waypoint's Up exceeds 0.8, which for unit vectors
 												// means less than about 37 degrees apart.
 												hit = currHit;
 										}
 								}
 						}
 				}
 				
 				if (col)
 						col.enabled = true;
 						
 				if (hit.distance != 0)
 				{
 						position = hit.point;
 						normal = hit.normal;
 						return true;
 				}
 				
 				//no closest
 				Debug.LogWarning("No position found for this track object! " + transform.position);
 				return false;
 		}
 		internal void SetObjectPosition(Vector3 position)
 		{
 				// Positions pass through Vector3Utils.RoundTo2Decimals before being applied.
 				transform.position = Vector3Utils.RoundTo2Decimals(position);
 		}
 		internal bool OnStopMoving(Vector3 lastValidPos, Vector3 lastValidNormal)
 		{
 				// The object is reactivated and deselected first, so the outline and occupation
 				// boxes are gone before the new placement is tried.
 				gameObject.SetActive(true);
 				OnDeselected();
 				
 				Vector3 previousPosition = transform.position;
 				Quaternion previousRotation = transform.rotation;
 				// The start point is lifted 0.3125 along the last valid normal, which leaves the
 				// surface within the rays' reach of 0.9375 past the object. On failure the
 				// previous pose is restored and false returned.
 				transform.position = lastValidPos + lastValidNormal * 0.3125f;
 				if (!SetSpawnTransform(false))
 				{
 						//back to previous
 						transform.position = previousPosition;
 						transform.rotation = previousRotation;
 						return false;
 				}
 				
 				return true;
 		}
 		internal bool VerifyCollisions(bool onlyTrackPartValidation = false)
 		{
 				//has collider to validate collisions?
 				if (occupationsCols == null)
 						return true;
 						
 				int mask = LayerManager.TrackObjectsMask;
 						
 				//check occupations validity
 				foreach (Collider col in occupationsCols)
 				{
 						// Half-extents come from the occupation collider's transform scale, not
 						// from the collider's own size. Trigger colliders are included.
 						Collider[] bugFix = Physics.OverlapBox(
 								col.transform.position,
 								col.transform.localScale * 0.5f,
 								col.transform.rotation,
 								LayerManager.TrackObjectsCompleteMask,
 								QueryTriggerInteraction.Collide
 						);
 								
 						// Overlaps with the object's own children are skipped.
 						foreach (Collider overlap in bugFix)
 						{
 								//do not validate on itself
 								if (overlap.transform.IsChildOf(transform))
 										continue;
 										
 								GameObject child = overlap.gameObject;
 								if (onlyTrackPartValidation == false)
 								{
 										// Tests layer membership. Layer 9 is bit 512, and OR-ing
 										// it into the mask leaves the mask unchanged only if that
 										// bit was already set. Outside track-part-only mode any
 										// such overlap fails.
 										if (mask == (mask | (1 << child.layer)))
 												return false;
 								}
 								
 								//check if object is in valid track part section
 								if (child.layer == LayerManager.Track)
 								{
 										// A Track overlap fails when its TrackPart forbids this
 										// object. Other layers fail only for raceable objects in
 										// full mode.
 										TrackPart part;
 										part = child.GetComponentInParent<TrackPart>();
 										if (part != null && !ValidObjectInTrackPart(this, part))
 												return false;
 								}
 								//else check if raceable object on empty track
 								else
 								{
 										if (onlyTrackPartValidation == false)
 										{
 												if (gameObject.layer == LayerManager.RaceableObject)
 														return false;
 										}
 								}
 						}
 				}
 				
 				return true;
 		}
 		internal static bool ValidObjectInTrackPart(ObjectBase obj, TrackPart trackPart)
 		{
 				// No object may sit on a start line part, and a RaceableObject may not sit on a
 				// height or twist part.
 				if ((trackPart.Entity.isStartline) ||
 								(obj is RaceableObject && (trackPart.Entity.isHeight || trackPart.Entity.isTwist)))
 						return false;
 						
 				return true;
 		}
 		internal bool VerifyPositionInGround()
 		{
 				//has collider to validate collisions?
 				if (occupationsCols == null)
 						return true;
 						
 				//check occupations validity
 				foreach (Collider col in occupationsCols)
 				{
 						//test corners first
 						if (TrackOccupation.IsInOffset(col.bounds.min))
 								if (TrackOccupation.IsInOffset(col.bounds.max))
 										if (TrackOccupation.IsInOffset(new Vector3(col.bounds.min.x, 0, col.bounds.max.z)))
 												if (TrackOccupation.IsInOffset(new Vector3(col.bounds.max.x, 0, col.bounds.min.z)))
 														continue;
 						// Reached when any of the four bound corners lies outside the track
 						// offset. The two mixed corners use y = 0, while min and max keep their
 						// own heights. An empty array passes.
 						return false;
 				}
 				
 				return true;
 		}
 		internal void UpdateNearObjectsPositions(Vector3 testPosition, Collider objCollider)
 		{
 				if (!objCollider)
 						return;
 						
 				Vector3 snappedSize = VectorExtensions.SnapToDetailedGrid(objCollider.bounds.size);
 				// Dividing by 3 and multiplying by 3 leaves the sum of the snapped sizes. A size
 				// of (1, 2, 3) gives 6, used both as the overlap half-extent and as the ray lift.
 				float checkOffset = (snappedSize.x + snappedSize.y + snappedSize.z) / 3 * 3;
 				var nearColliders = Physics.OverlapBox(testPosition, Vector3.one * checkOffset, Quaternion.identity, LayerManager.TrackObjectsMask, QueryTriggerInteraction.Collide);
 				for (int i = 0; i < nearColliders.Length; i++)
 				{
 						// Each ObjectBase found, this one included, drops along its own up axis
 						// onto the raceable surface below it. An object with several colliders in
 						// range is handled once per collider.
 						var obj = nearColliders[i].GetComponentInParent<ObjectBase>();
 						if (obj)
 						{
 								//cast a ray and move to hit where object is correctly supported
 								RaycastHit hit;
 								if (OnWheelsPhysics.Raycast(obj.transform.position + obj.transform.up * checkOffset, -obj.transform.up, out hit, 10000, LayerManager.RaceableMask))
 										obj.transform.position = hit.point;
 						}
 				}
 		}		
 		
 		//references
 		internal void OnSelected()
 		{
 				ShowOccupationArea(true);
 				ObjectManager.EnableObjectsEditCollision(this, true);
 				SetSelectedEffect(true);
 		}
 		internal void OnDeselected()
 		{
 				ShowOccupationArea(false);
 				ObjectManager.EnableObjectsEditCollision(this, false);
 				SetSelectedEffect(false);
 		}
 		internal void ShowOccupationArea(bool enable = true)
 		{
 				if (occupationsCols == null)
 						return;
 						
 				foreach (Collider col in occupationsCols)
 						col.gameObject.SetActive(enable);
 		}
 		/// <summary>
 		/// Any previous outline is cleared first, so two calls with true leave a single outline.
 		/// While it is shown, the original renderers are hidden and clones with an outline material
 		/// stand in for them under a child named OutLine, the name ClearOutLine searches for.
 		/// </summary>
 		protected virtual void SetSelectedEffect(bool show)
 		{
 				ClearOutLine();
 				
 				if (meshes == null || meshes.Length == 0)
 						meshes = GetComponentsInChildren<MeshRenderer>();
 						
 				foreach (Renderer renderer in meshes)
 				{
 						if (renderer)
 								renderer.enabled = !show;
 				}
 				if (!show)
 						return;
 						
 				outLineContainer = new GameObject("OutLine");
 				outLineContainer.transform.SetParent(transform);
 				selectedEffectMaterials = new Material[meshes.Length];
 				
 				//outLined in part
 				for (int i = 0; i < meshes.Length; i++)
 				{
 						if ((bool)meshes[i])
 						{
 								// The clone is created under the original's parent so it takes the
 								// same world pose, then moved under the container. SetParent keeps
 								// world position by default.
 								var clone = Instantiate(meshes[i].gameObject, meshes[i].transform.position, meshes[i].transform.rotation, meshes[i].transform.parent);
 								var cloneRenderer = clone.GetComponent<Renderer>();
 								
 								//shader and color
 								var outLineMat = new Material(PrefabManager.PrefabEntity.outlineShader);
 								outLineMat.SetColor("_Color", SelectedValidColor);
 								
 								var materials = cloneRenderer.sharedMaterials;
 								for (int k = 0; k < materials.Length; k++)
 										materials[k] = selectedEffectMaterials[i] = outLineMat;
 								cloneRenderer.sharedMaterials = materials;
 								
 								cloneRenderer.enabled = true;
 								
 								//parent
 								clone.transform.SetParent(outLineContainer.transform);
 						}
 				}
 		}
 		internal virtual void SetSelectedEffectValid(bool isValid)
 		{
 				// selectedEffectMaterials is created by SetSelectedEffect(true), so an outline
 				// must have been shown at least once. Material.color writes the same _Color
 				// property that is set there.
 				for (int i = 0; i < selectedEffectMaterials.Length; i++)
 				{
 						if ((bool)selectedEffectMaterials[i])
 								selectedEffectMaterials[i].color = isValid ? SelectedValidColor : SelectedInvalidColor;
 				}
 		}
 		internal virtual void ClearOutLine()
 		{
 				// These materials were made with new Material, so they are destroyed explicitly
 				// along with the container.
 				if (selectedEffectMaterials != null)
 						foreach (Material mat in selectedEffectMaterials)
 								if (mat)
 										Destroy(mat);
 										
 				if (outLineContainer != null)
 				{
 						Destroy(outLineContainer);
 				}
 				else
 				{
 						Transform find = transform.Find("OutLine");
 						if (find == null)
 								return;
 								
 						Destroy(find.gameObject);
 				}
 		}
 		internal virtual void UpdateSelected()
 		{
 		}
 		internal virtual bool SetRotation(Vector3 normal, bool isSpawn = false)
 		{
 				// Faces the object along the center circuit. It uses world forward when there is
 				// no route point, and the previous waypoint's forward when not spawning and
 				// IsInFront holds. Otherwise it uses the segment direction.
 				var res = TrackBehaviour.instance.circuit.centerCircuit.GetRoutePoint(transform.position);
 				Vector3 target = Vector3.forward;
 				if (res == null)
 						target = Vector3.forward;
 				else if (!isSpawn && Vector3Utils.IsInFront(res.previous, res.next, res.previous.Forward))
 						target = res.previous.Forward;
 				else
 						target = res.Direction;
 						
 				// Projecting onto the surface plane makes the forward perpendicular to the normal,
 				// so LookRotation sets up exactly to the normal. The method always returns true.
 				transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(target, normal), normal);
 				return true;
 		}
 		internal virtual int GetPositionTestMask()
 		{
 				return LayerManager.RaceableMask;
 		}
 		internal virtual void UpdateNearObjectsPositions()
 		{
 		}
 		
 		//culling
 		public void SetCullingVisibility(bool option)
 		{
 				// Repeated calls never restart a fade: a show is ignored while Active or FadeIn,
 				// and a hide while Inactive or FadeOut. A show during FadeOut switches to FadeIn.
 				if (option && m_cullingState != ObjectCullingState.Active && m_cullingState != ObjectCullingState.FadeIn)
 						EnterCullingState(ObjectCullingState.FadeIn);
 				else if (!option && m_cullingState != ObjectCullingState.Inactive && m_cullingState != ObjectCullingState.FadeOut)
 						EnterCullingState(ObjectCullingState.FadeOut);
 		}
 		public void EnterCullingState(ObjectCullingState nextState)
 		{
 				// The new state is stored before LeaveCullingState and the entry actions below
 				// run.
 				if (nextState == m_cullingState)
 						return;
 						
 				ObjectCullingState previous = m_cullingState;
 				m_cullingState = nextState;
 				LeaveCullingState(previous, nextState);
 				switch (m_cullingState)
 				{
 						case ObjectCullingState.Inactive:
 						{
 								if (cullingType == ObjectCullingType.Full)
 										gameObject.SetActive(false);
 								else
 								{
 										//only disable visual if game has ended
 										if (GameModeBase.GameModeStatus == GameModeState.Over)
 										{
 												// Once the game is over, Visual culling deactivates
 												// the whole object too.
 												gameObject.SetActive(false);
 										}
 										else if (visual != null)
 												visual.gameObject.SetActive(false);
 								}
 								break;
 						}
 						case ObjectCullingState.FadeIn:
 						{
 								if (cullingType == ObjectCullingType.Full)
 										gameObject.SetActive(true);
 								else if (visual != null)
 										visual.gameObject.SetActive(true);
 								if (m_fadeInEffect)
 										m_fadeInEffect.Rewind();
 								break;
 						}
 						case ObjectCullingState.Active:
 								break;
 						case ObjectCullingState.FadeOut:
 						{
 								if (m_fadeOutEffect)
 										m_fadeOutEffect.Rewind();
 								break;
 						}
 				}
 		}
 		/// <summary>
 		/// FadeIn and FadeOut move on when UpdateAnimation returns true, or at once when the
 		/// matching effect is missing. Without a fade-in effect, the fade-out effect's ResetScale
 		/// is called before becoming Active.
 		/// </summary>
 		public void UpdateCulling(float dt)
 		{
 				switch (m_cullingState)
 				{
 						case ObjectCullingState.Inactive:
 								break;
 						case ObjectCullingState.FadeIn:
 						{
 								if (m_fadeInEffect)
 								{
 										if (m_fadeInEffect.UpdateAnimation(dt))
 										{
 												EnterCullingState(ObjectCullingState.Active);
 										}
 								}
 								else
 								{
 										if (m_fadeOutEffect)
 												m_fadeOutEffect.ResetScale();
 										EnterCullingState(ObjectCullingState.Active);
 								}
 								break;
 						}
 						case ObjectCullingState.Active:
 								break;
 						case ObjectCullingState.FadeOut:
 						{
 								if (m_fadeOutEffect)
 								{
 										if (m_fadeOutEffect.UpdateAnimation(dt))
 										{
 												EnterCullingState(ObjectCullingState.Inactive);
 										}
 								}
 								else
 								{
 										EnterCullingState(ObjectCullingState.Inactive);
 								}
 								break;
 						}
 				}
 		}
 		public void LeaveCullingState(ObjectCullingState previous, ObjectCullingState next)
 		{
 				// Every branch is empty, so the call has no effect. It switches on m_cullingState,
 				// which already holds next when EnterCullingState calls it.
 				switch (m_cullingState)
 				{
 						case ObjectCullingState.Inactive:
 								break;
 						case ObjectCullingState.FadeIn:
 								break;
 						case ObjectCullingState.Active:
 								break;
 						case ObjectCullingState.FadeOut:
 								break;
 				}
 		}
}
