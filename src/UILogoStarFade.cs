/*
 * Scales each child of m_transforms according to where it lies around this object. The child's
 * distance selects one of four angle rings, and its direction picks a factor from that ring's
 * angle window. The factor is shaped by an animation curve and mapped into m_scale. Children above
 * the local x-axis use the left angles and left curve. Children below it use the right angles and
 * the right curve, with the factor inverted. Angles and their cosines are rebuilt every frame from
 * the object's z rotation. ExecuteInEditMode makes the scaling run in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILogoStarFade : MonoBehaviour
{
	public bool		m_active = true;
	public bool		m_debug	= true;
	/// <summary>
	/// Only the children of this transform are scaled; the transform itself is not.
	/// </summary>
	public Transform		m_transforms;
	/// <summary>
	/// x is the scale for a factor of 0 and y for a factor of 1, so the defaults run from 0 to
	/// 100/60 (about 1.67).
	/// </summary>
	public Vector2	m_scale	= new Vector2(0.0f, 100.0f/60.0f);
	public float	m_distance = 232.0f;
	public Vector3	m_dir = Vector3.forward;
	public Transform m_root;


	/// <summary>
	/// Ring 0 applies up to normalized distance 0.25, ring 1 at 0.5, ring 2 at 0.75 and ring 3 at 1
	/// and beyond, with the window blended between neighbouring rings. For left rings, x is the
	/// angle that gives factor 1 and y the angle that gives factor 0.
	/// </summary>
	public Vector2	m_angleLeft3	= new Vector2(30.0f, 45.0f);
	public Vector2	m_angleLeft2 = new Vector2(30.0f, 45.0f);
	public Vector2	m_angleLeft1 = new Vector2(30.0f, 45.0f);
	public Vector2	m_angleLeft0 = new Vector2(30.0f, 45.0f);
	public AnimationCurve	m_animCurveLeft	= AnimationCurve.EaseInOut(0,0,1,1);

	public Vector2	m_angleRight3	= new Vector2(30.0f, 45.0f);
	public Vector2	m_angleRight2 = new Vector2(30.0f, 45.0f);
	public Vector2	m_angleRight1 = new Vector2(30.0f, 45.0f);
	public Vector2	m_angleRight0 = new Vector2(30.0f, 45.0f);
	public AnimationCurve	m_animCurveRight	= AnimationCurve.EaseInOut(0,0,1,1);
	/// <summary>
	/// x and y hold the left pair shifted by 90 minus rotZ, and z and w hold the right pair shifted
	/// by rotZ minus 90.
	/// </summary>
	Vector4	m_ang3;
	Vector4	m_ang2;
	Vector4	m_ang1;
	Vector4	m_ang0;
	Vector4	m_normalizedAngles3;
	Vector4	m_normalizedAngles2;
	Vector4	m_normalizedAngles1;
	Vector4	m_normalizedAngles0;

	void UpdateAngles()
	{
		m_dir = this.transform.localToWorldMatrix.MultiplyVector(Vector3.right).normalized;
		float rotZ = transform.localEulerAngles.z;
		// With rotZ 0 and the defaults, the left angles become 120 and 135 degrees and the right
		// angles become -60 and -45 degrees.
		m_ang3 = new Vector4(m_angleLeft3.x-rotZ+90.0f, m_angleLeft3.y-rotZ+90.0f, m_angleRight3.x+rotZ-90.0f, m_angleRight3.y+rotZ-90.0f);
		m_ang2 = new Vector4(m_angleLeft2.x-rotZ+90.0f, m_angleLeft2.y-rotZ+90.0f, m_angleRight2.x+rotZ-90.0f, m_angleRight2.y+rotZ-90.0f);
		m_ang1 = new Vector4(m_angleLeft1.x-rotZ+90.0f, m_angleLeft1.y-rotZ+90.0f, m_angleRight1.x+rotZ-90.0f, m_angleRight1.y+rotZ-90.0f);
		m_ang0 = new Vector4(m_angleLeft0.x-rotZ+90.0f, m_angleLeft0.y-rotZ+90.0f, m_angleRight0.x+rotZ-90.0f, m_angleRight0.y+rotZ-90.0f);
		
		// Stored as cosines so they can be compared directly with the dot product of a child's
		// direction and the local x-axis.
		m_normalizedAngles3 = new Vector4(Mathf.Cos(Mathf.Deg2Rad*m_ang3.x), Mathf.Cos(Mathf.Deg2Rad*m_ang3.y), Mathf.Cos(Mathf.Deg2Rad*m_ang3.z), Mathf.Cos(Mathf.Deg2Rad*m_ang3.w));
		m_normalizedAngles2 = new Vector4(Mathf.Cos(Mathf.Deg2Rad*m_ang2.x), Mathf.Cos(Mathf.Deg2Rad*m_ang2.y), Mathf.Cos(Mathf.Deg2Rad*m_ang2.z), Mathf.Cos(Mathf.Deg2Rad*m_ang2.w));
		m_normalizedAngles1 = new Vector4(Mathf.Cos(Mathf.Deg2Rad*m_ang1.x), Mathf.Cos(Mathf.Deg2Rad*m_ang1.y), Mathf.Cos(Mathf.Deg2Rad*m_ang1.z), Mathf.Cos(Mathf.Deg2Rad*m_ang1.w));
		m_normalizedAngles0 = new Vector4(Mathf.Cos(Mathf.Deg2Rad*m_ang0.x), Mathf.Cos(Mathf.Deg2Rad*m_ang0.y), Mathf.Cos(Mathf.Deg2Rad*m_ang0.z), Mathf.Cos(Mathf.Deg2Rad*m_ang0.w));

			
		if(m_animCurveLeft.length == 0 || m_animCurveRight.length == 0)
		{
			Console.LogError("UILogoStarFade.'" + this.name + "': One or more animation curves are not defined for this behavior.");
		}
	}

	void Awake()
	{
		// m_root's x scale enters the distance normalization, so it falls back to this object.
		if (m_root == null)
			m_root = transform;
	}

	void Start()
	{
		UpdateAngles();
	}

	void Update()
	{
		UpdateAngles();

		if(m_active)
		{
			float 	scale	= 1;
			float	distN;
			float	mul;
			Vector3	localDir = Vector2.zero;
			if(m_transforms != null)
			{
				foreach(Transform t in m_transforms.transform)
				{	
					localDir = transform.worldToLocalMatrix.MultiplyVector(t.position - transform.position);

					// A value of 1 means the child sits m_distance away after both x scales are
					// applied. For example, with m_distance 232 and both scales 1, a child 174
					// units away gives 0.75.
					distN = localDir.magnitude / (m_distance * this.transform.localScale.x * m_root.localScale.x);
					if (localDir.y >= 0)
					{
						// Upper
						if (distN >= 0.25f)
						{
							if (distN >= 0.50f)
							{
								if (distN >= 0.75f)
								{
									// distN 0.875 gives mul 0.5, which places the window halfway
									// between the bounds of rings 2 and 3.
									mul = Mathf.InverseLerp(0.75f, 1.00f, distN);
									// With the default cosines -0.707 (135 degrees) and -0.5 (120
									// degrees), a child at 120 degrees gets factor 1, a child at
									// 135 degrees gets 0, and InverseLerp clamps anything outside
									// that range.
									scale = Mathf.Max(0, Mathf.InverseLerp(	Mathf.Lerp(m_normalizedAngles2.y, m_normalizedAngles3.y, mul),
																			Mathf.Lerp(m_normalizedAngles2.x, m_normalizedAngles3.x, mul),
																			Vector3.Dot(localDir.normalized, Vector3.right)
																			));
																		
								}
								else
								{
									mul = Mathf.InverseLerp(0.50f, 0.75f, distN);
									scale = Mathf.Max(0, Mathf.InverseLerp(	Mathf.Lerp(m_normalizedAngles1.y, m_normalizedAngles2.y, mul),
																			Mathf.Lerp(m_normalizedAngles1.x, m_normalizedAngles2.x, mul),
																			Vector3.Dot(localDir.normalized, Vector3.right)
																			));
								}
							}
							else
							{
								mul = Mathf.InverseLerp(0.25f, 0.50f, distN);
								scale = Mathf.Max(0, Mathf.InverseLerp(	Mathf.Lerp(m_normalizedAngles0.y, m_normalizedAngles1.y, mul),
																		Mathf.Lerp(m_normalizedAngles0.x, m_normalizedAngles1.x, mul),
																		Vector3.Dot(localDir.normalized, Vector3.right)
																		));
							}
						}
						else
						{
							scale = Mathf.Max(0, Mathf.InverseLerp(	m_normalizedAngles0.y, m_normalizedAngles0.x, Vector3.Dot(localDir.normalized, Vector3.right) ));
						}

						// The curve's output is multiplied by its last key's time, so the default
						// ease curve ending at time 1 passes through unchanged. With the defaults,
						// factor 1 maps to scale 1.67.
						scale = Mathf.Lerp(m_scale.x, m_scale.y, m_animCurveLeft.Evaluate(scale) * m_animCurveLeft[m_animCurveLeft.length-1].time);

					}
					else
					{
						// Lower
						if (distN >= 0.25f)
						{
							if (distN >= 0.50f)
							{
								if (distN >= 0.75f)
								{
									mul = Mathf.InverseLerp(0.75f, 1.00f, distN);
									scale = Mathf.Max(0, Mathf.InverseLerp(	Mathf.Lerp(m_normalizedAngles2.w, m_normalizedAngles3.w, mul),
																			Mathf.Lerp(m_normalizedAngles2.z, m_normalizedAngles3.z, mul),
																			Vector3.Dot(localDir.normalized, Vector3.right)
																			));
																		
								}
								else
								{
									mul = Mathf.InverseLerp(0.50f, 0.75f, distN);
									scale = Mathf.Max(0, Mathf.InverseLerp(	Mathf.Lerp(m_normalizedAngles1.w, m_normalizedAngles2.w, mul),
																			Mathf.Lerp(m_normalizedAngles1.z, m_normalizedAngles2.z, mul),
																			Vector3.Dot(localDir.normalized, Vector3.right)
																			));
								}
							}
							else
							{
								mul = Mathf.InverseLerp(0.25f, 0.50f, distN);
								scale = Mathf.Max(0, Mathf.InverseLerp(	Mathf.Lerp(m_normalizedAngles0.w, m_normalizedAngles1.w, mul),
																		Mathf.Lerp(m_normalizedAngles0.z, m_normalizedAngles1.z, mul),
																		Vector3.Dot(localDir.normalized, Vector3.right)
																		));
							}
						}
						else
						{
							scale = Mathf.Max(0, Mathf.InverseLerp(	m_normalizedAngles0.w, m_normalizedAngles0.z, Vector3.Dot(localDir.normalized, Vector3.right) ));
						}

						// Evaluated at 1 minus the factor, so with defaults a lower child at -60
						// degrees (factor 1) gets scale 0, and one at -45 degrees gets about 1.67.
						scale = Mathf.Lerp(m_scale.x, m_scale.y, m_animCurveRight.Evaluate(1.0f -scale) * m_animCurveRight[m_animCurveRight.length-1].time);
					} 

					
					
					
					// Scale is uniform on all three axes.
					t.localScale = new Vector3(scale, scale, scale);
				}
			}
		}
	}
}
