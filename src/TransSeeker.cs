/*
 * Fits three rotate-then-scale transform pairs so that input points land on their paired output
 * points, by evolving a population of candidate settings. Each candidate is scored by writing it
 * onto the transforms (ApplyToTrans) and summing squared distances between paired points
 * (GetError); FullAttrib bundles both steps. Iterate seeds the generator, then repeatedly lets
 * Step replace about the worst quarter with random candidates and lets Mix pull the worse half
 * toward the best; IterateEnd tries blends of the worst four and leaves the best pose on the
 * transforms. The static error range in TransSeq is shared by all candidates and sets Mix's
 * weighting.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class TransSeeker : MonoBehaviour {

	[Serializable]
	public class TransSeq{
		public string name = "Set";
		/// <summary>
		/// Widened by every error assignment; GenerateRandoms and IterateEnd reset it to the ends
		/// of the sorted population.
		/// </summary>
		public static float m_minError = 999999999f;
		public static float m_maxError;

		public Vector3 rotZ0;
		public Vector3 rotZ1;
		public Vector3 rotZ2;
		public float scaX0;
		public float scaY0;

		public float scaX1;
		public float scaY1;
		public float scaX2;
		public float scaY2;

		/// <summary>
		/// Starts huge so an unscored candidate sorts last.
		/// </summary>
		public float m_error = 999999999f;

		public TransSeq(Vector3 z0, float x0, float y0, Vector3 z1, float x1, float y1, Vector3 z2, float x2, float y2){
			rotZ0 = z0;					rotZ1 = z1;					rotZ2 = z2;
			scaX0 = x0;	scaX1 = x1;	scaX2 = x2;						
			scaY0 = y0;	scaY1 = y1;	scaY2 = y2;

		}

		/// <summary>
		/// Randomize and Refine start from TransSeq(0f) and overwrite every field in an
		/// initializer.
		/// </summary>
		public TransSeq(float all){
			rotZ0 = new Vector3(all,all,all);				
			rotZ1 = new Vector3(all,all,all);				
			rotZ2 = new Vector3(all,all,all);				
			scaX0 = all;
			scaX1 = all;
			scaX2 = all;		
			scaY0 = all;
			scaY1 = all;
			scaY2 = all;

		}
			
		/// <summary>
		/// The smaller of the two scale factors of each stage.
		/// </summary>
		public float minScale0{ get{ 
				return Mathf.Min(scaX0, scaY0);
			}
		}
		public float minScale1{ get{ 
				return Mathf.Min(scaX1, scaY1);
			}
		}
		public float minScale2{ get{ 
				return Mathf.Min(scaX2, scaY2);
			}
		}

		public float error{
			get{ 
				return m_error;
			}
			// Besides storing the value, keeps the shared range wide enough to contain it.
			set{ 
				m_error = value;
				name = m_error.ToString ("0.000000000");
				if (m_minError > value) {
					m_minError = value;
				}
				if (m_maxError < value) {
					m_maxError = value;
				}
			}
		}

		/// <summary>
		/// The blend factor is clamped to 0..1; LerpUnclamped below extrapolates instead, so 1.5
		/// goes half again past b.
		/// </summary>
		public static TransSeq Lerp(TransSeq a, TransSeq b, float x){
			return new TransSeq (
				           Vector3.Lerp(a.rotZ0, b.rotZ0, x),
				           Mathf.Lerp(a.scaX0, b.scaX0, x),
				           Mathf.Lerp(a.scaY0, b.scaY0, x),
				           Vector3.Lerp(a.rotZ1, b.rotZ1, x),
				           Mathf.Lerp(a.scaX1, b.scaX1, x),
				           Mathf.Lerp(a.scaY1, b.scaY1, x),
				           Vector3.Lerp(a.rotZ2, b.rotZ2, x),
				           Mathf.Lerp(a.scaX2, b.scaX2, x),
				           Mathf.Lerp(a.scaY2, b.scaY2, x)
			           );
		}
		public static TransSeq LerpUnclamped(TransSeq a, TransSeq b, float x){
			return new TransSeq ( 
				Vector3.LerpUnclamped(a.rotZ0, b.rotZ0, x),
				Mathf.LerpUnclamped(a.scaX0, b.scaX0, x),
				Mathf.LerpUnclamped(a.scaY0, b.scaY0, x),
				Vector3.LerpUnclamped(a.rotZ1, b.rotZ1, x),
				Mathf.LerpUnclamped(a.scaX1, b.scaX1, x),
				Mathf.LerpUnclamped(a.scaY1, b.scaY1, x),
				Vector3.LerpUnclamped(a.rotZ2, b.rotZ2, x),
				Mathf.LerpUnclamped(a.scaX2, b.scaX2, x),
				Mathf.LerpUnclamped(a.scaY2, b.scaY2, x)
			);
		}
	}
	[Header("Points:")]
	public Transform[] m_ins;
	public Transform[] m_outs;

	[Header("Bionic Arm:")]
	public Transform m_rot0;
	public Transform m_sca0;

	public Transform m_rot1;
	public Transform m_sca1;

	public Transform m_rot2;
	public Transform m_sca2;

	/// <summary>
	/// Lower bounds for random scales; the matching upper bounds are m_maxScale0..2.
	/// </summary>
	[HideInInspector] public float	m_minScale0 = 0;
	[HideInInspector] public float	m_minScale1 = 0;
	[HideInInspector] public float	m_minScale2 = 0;
	[Header("Solutions:")]
	public TransSeq[] m_collection;
	[Header("Iteration:")]
	public int m_maxIters = 100;
	public float m_learningRate = .5f; // positive enables Mix
	[Header("Refine:")]
	public float m_refineDegrees = 5f;
	/// <summary>
	/// Range of the factor each scale is multiplied by in Refine, e.g. .8..1.2 changes a scale by
	/// at most 20%.
	/// </summary>
	public Vector2 m_refineScale = new Vector2(.8f, 1.2f);

	[HideInInspector] public float m_maxScale0 =2f;
	[HideInInspector] public float m_minRotation0 =	-90f;
	[HideInInspector] public float m_maxRotation0=90f;
	[HideInInspector] public float m_maxScale1=2f;
	[HideInInspector] public float m_minRotation1=	-90f;
	[HideInInspector] public float m_maxRotation1=90f;	
	[HideInInspector] public float m_maxScale2=2f;	
	[HideInInspector] public float m_minRotation2=	-90f;
	[HideInInspector] public float m_maxRotation2=90f;

	[ContextMenu("Reset Widgets")]
	public void ResetWidgets(){
		m_rot0.localEulerAngles = Vector3.zero;				
		m_sca0.localScale = Vector3.one;	
		m_rot1.localEulerAngles = Vector3.zero;				
		m_sca1.localScale = Vector3.one;	
		m_rot2.localEulerAngles = Vector3.zero;				
		m_sca2.localScale = Vector3.one;	
	}
	public void ApplyToTrans(TransSeq s){
		m_rot0.localEulerAngles = s.rotZ0;
		// Only x and y come from the candidate; z scale is written as 0.
		m_sca0.localScale = new Vector3(s.scaX0, s.scaY0, 0);
		m_rot1.localEulerAngles = s.rotZ1;
		m_sca1.localScale = new Vector3(s.scaX1, s.scaY1, 0);
		m_rot2.localEulerAngles = s.rotZ2;
		m_sca2.localScale = new Vector3(s.scaX2, s.scaY2, 0);
	}
	/// <summary>
	/// Sum of squared world-space gaps between m_ins[i] and m_outs[i]; on mismatched, empty or null
	/// entries it logs and returns without touching the candidate's error.
	/// </summary>
	public void GetError(TransSeq s){
		float error = 0f;
		if ((m_ins.Length < 1) || (m_outs.Length < 1) || (m_ins.Length != m_outs.Length)) {
			Console.LogError ("TransSeeker: get your points arrays fixed, please.");
			return;
		}
		for (int i = 0; i < m_ins.Length; i++) {
			if ((m_ins [i] == null) || (m_outs [i] == null)) {
				Console.LogError ("TransSeeker: get your points arrays fixed, please.");
				return;
			}
			error += (m_ins [i].position - m_outs [i].position).sqrMagnitude;
		}
		s.error = error;
	}
	public static Vector3 RandomVector(float min, float max){
		return new Vector3(
			UnityEngine.Random.Range(min, max), 
			UnityEngine.Random.Range(min, max), 
			UnityEngine.Random.Range(min, max));
	}
	/// <summary>
	/// Every angle component and every scale is drawn independently from its stage's range; the
	/// result is not yet applied or scored.
	/// </summary>
	public TransSeq Randomize(){
		return new TransSeq (0f) {
			rotZ0 = RandomVector(m_minRotation0, m_maxRotation0),
			rotZ1 = RandomVector(m_minRotation1, m_maxRotation1),
			rotZ2 = RandomVector(m_minRotation2, m_maxRotation2),
			scaX0 = UnityEngine.Random.Range (m_minScale0, m_maxScale0),
			scaY0 = UnityEngine.Random.Range (m_minScale0, m_maxScale0),
			scaX1 = UnityEngine.Random.Range (m_minScale1, m_maxScale1),
			scaY1 = UnityEngine.Random.Range (m_minScale1, m_maxScale1),
			scaX2 = UnityEngine.Random.Range (m_minScale2, m_maxScale2),
			scaY2 = UnityEngine.Random.Range (m_minScale2, m_maxScale2),
		};
	}
	[ContextMenu("Generate Randoms")]
	public void GenerateRandoms(){
		// Seeding happens before the empty check, so it runs even when nothing is generated.
		UnityEngine.Random.InitState ((int)DateTime.Now.Ticks);
		if (m_collection.Length < 1) {
			return;
		}
		// Starts at 1, so whatever sits at index 0 survives regeneration.
		for (int i = 1; i < m_collection.Length; i++) {
			m_collection [i] = Randomize ();
			ApplyToTrans (m_collection [i]);
			GetError (m_collection [i]);
		}
		Array.Sort (m_collection, (x, y) => x.m_error.CompareTo (y.m_error));
		// Resets the shared range to the real extremes, discarding widening left by earlier
		// assignments.
		TransSeq.m_maxError = m_collection [m_collection.Length - 1].error;
		TransSeq.m_minError = m_collection [0].error;
		// Scoring left the last candidate's pose on the transforms; this restores zero rotations
		// and unit scales.
		ResetWidgets ();
		Console.Log (TransSeq.m_minError.ToString("0.00000000")+"\t"+TransSeq.m_maxError.ToString("0.00000000"));
	}
	/// <summary>
	/// The worse john's error, the harder it moves toward best: with range 1..5 and error 4, k is
	/// .75, k² is .5625, and a learning rate of .5 moves it about 28% of the way.
	/// </summary>
	public TransSeq Mix(TransSeq john, TransSeq best){
		float k = Mathf.InverseLerp (TransSeq.m_minError, TransSeq.m_maxError, john.error);
		return new TransSeq (
			Vector3.LerpUnclamped (john.rotZ0, best.rotZ0, k * k * m_learningRate),
			Mathf.LerpUnclamped (john.scaX0, best.scaX0, k * k * m_learningRate),
			Mathf.LerpUnclamped (john.scaY0, best.scaY0, k * k * m_learningRate),
			Vector3.LerpUnclamped (john.rotZ1, best.rotZ1, k * k * m_learningRate),
			Mathf.LerpUnclamped (john.scaX1, best.scaX1, k * k * m_learningRate),
			Mathf.LerpUnclamped (john.scaY1, best.scaY1, k * k * m_learningRate),
			Vector3.LerpUnclamped (john.rotZ2, best.rotZ2, k * k * m_learningRate),
			Mathf.LerpUnclamped (john.scaX2, best.scaX2, k * k * m_learningRate),
			Mathf.LerpUnclamped (john.scaY2, best.scaY2, k * k * m_learningRate)
		);
	}
	public void Mix(){
		// With fewer than four candidates nothing is mixed.
		if (m_collection.Length < 4) {
			return;
		}
		// Index 0 is taken as the best, which holds after Step, since Step sorts and never
		// replaces slot 0; e.g. with 10 entries, slots 5..9 are mixed.
		for (int i = m_collection.Length / 2; i < m_collection.Length; i++) {
			m_collection [i] = FullAttrib (Mix (m_collection [i], m_collection [0]));
		}
	}
	/// <summary>
	/// Applies then scores, leaving the transforms posed as t; returns the same instance.
	/// </summary>
	public TransSeq FullAttrib(TransSeq t){
		ApplyToTrans (t);
		GetError (t);
		return t;
	}
	/// <summary>
	/// Sorts, keeps the best step fraction and redraws the rest, e.g. step .75 with 20 entries
	/// redraws slots 15..19; the tail is left unsorted.
	/// </summary>
	public void Step(float step = 0f){ // step is from 0 to 1;
		if (m_collection.Length < 4) {
			return;
		}
		int index = Mathf.RoundToInt (step * m_collection.Length);
		Array.Sort (m_collection, (x, y) => x.error.CompareTo (y.error));
		for (int i = index; i < m_collection.Length; i++) {
			m_collection [i] = FullAttrib(Randomize ());
		}
	}
	/// <summary>
	/// Overwrites the tail with jittered copies of the head in order, e.g. with 10 entries and step
	/// .5, slot 5 comes from 0 and slot 9 from 4.
	/// </summary>
	public void Refine (float degrees, Vector2 scale, float step = .5f) {
		if (m_collection.Length < 4) {
			return;
		}
		int index = Mathf.RoundToInt (step * m_collection.Length);
		Array.Sort (m_collection, (x, y) => x.error.CompareTo (y.error));
		int c = 0;
		for (int i = index; i < m_collection.Length; i++) {
			m_collection [i] = FullAttrib(Refine (m_collection [c], degrees, scale));
			c++;
		}
	}
	/// <summary>
	/// Each angle moves by up to ±degrees and each scale is multiplied by a factor within
	/// scale.x..scale.y.
	/// </summary>
	public TransSeq Refine (TransSeq t, float degrees, Vector2 scale) { 
		return new TransSeq (0f) {
			rotZ0 = new Vector3 (t.rotZ0.x + Random.Range (-degrees, degrees), t.rotZ0.y + Random.Range (-degrees, degrees), t.rotZ0.z + Random.Range (-degrees, degrees)),
			rotZ1 = new Vector3 (t.rotZ1.x + Random.Range (-degrees, degrees), t.rotZ1.y + Random.Range (-degrees, degrees), t.rotZ1.z + Random.Range (-degrees, degrees)),
			rotZ2 = new Vector3 (t.rotZ2.x + Random.Range (-degrees, degrees), t.rotZ2.y + Random.Range (-degrees, degrees), t.rotZ2.z + Random.Range (-degrees, degrees)),
			scaX0 = t.scaX0 * Random.Range (scale.x, scale.y),
			scaY0 = t.scaY0 * Random.Range (scale.x, scale.y),
			scaX1 = t.scaX1 * Random.Range (scale.x, scale.y),
			scaY1 = t.scaY1 * Random.Range (scale.x, scale.y),
			scaX2 = t.scaX2 * Random.Range (scale.x, scale.y),
			scaY2 = t.scaY2 * Random.Range (scale.x, scale.y),
		};
	}
	/// <summary>
	/// Shifts every angle component by 360 once if it lies outside -180..180, so 270 becomes -90,
	/// then rescores, sorts and shows the best.
	/// </summary>
	[ContextMenu("Clamp Angles")]
	public void ClampAngles(){
		for (int i = 0; i < m_collection.Length; i++) {
			if (m_collection [i].rotZ0.x > 180f) {
				m_collection [i].rotZ0.x -= 360f;
			}
			if (m_collection [i].rotZ0.x < -180f) {
				m_collection [i].rotZ0.x += 360f;
			}
			if (m_collection [i].rotZ0.y > 180f) {
				m_collection [i].rotZ0.y -= 360f;
			}
			if (m_collection [i].rotZ0.y < -180f) {
				m_collection [i].rotZ0.y += 360f;
			}
			if (m_collection [i].rotZ0.z > 180f) {
				m_collection [i].rotZ0.z -= 360f;
			}
			if (m_collection [i].rotZ0.z < -180f) {
				m_collection [i].rotZ0.z += 360f;
			}

			if (m_collection [i].rotZ1.x > 180f) {
				m_collection [i].rotZ1.x -= 360f;
			}
			if (m_collection [i].rotZ1.x < -180f) {
				m_collection [i].rotZ1.x += 360f;
			}
			if (m_collection [i].rotZ1.y > 180f) {
				m_collection [i].rotZ1.y -= 360f;
			}
			if (m_collection [i].rotZ1.y < -180f) {
				m_collection [i].rotZ1.y += 360f;
			}
			if (m_collection [i].rotZ1.z > 180f) {
				m_collection [i].rotZ1.z -= 360f;
			}
			if (m_collection [i].rotZ1.z < -180f) {
				m_collection [i].rotZ1.z += 360f;
			}

			if (m_collection [i].rotZ2.x > 180f) {
				m_collection [i].rotZ2.x -= 360f;
			}
			if (m_collection [i].rotZ2.x < -180f) {
				m_collection [i].rotZ2.x += 360f;
			}
			if (m_collection [i].rotZ2.y > 180f) {
				m_collection [i].rotZ2.y -= 360f;
			}
			if (m_collection [i].rotZ2.y < -180f) {
				m_collection [i].rotZ2.y += 360f;
			}
			if (m_collection [i].rotZ2.z > 180f) {
				m_collection [i].rotZ2.z -= 360f;
			}
			if (m_collection [i].rotZ2.z < -180f) {
				m_collection [i].rotZ2.z += 360f;
			}
			ApplyToTrans (m_collection [i]);
			GetError (m_collection [i]);
		}
		Array.Sort (m_collection, (x, y) => x.error.CompareTo (y.error));
		// Leaves the transforms posed as the best candidate.
		ApplyToTrans (m_collection [0]);
	}
	[ContextMenu("Iterate")] 
	public void Iterate(){
		IterateStart ();
		IterateStep (m_maxIters);
		IterateEnd ();
	}
	public void IterateStart(){
		if (m_collection.Length < 1) {
			return;
		}
		UnityEngine.Random.InitState ((int)DateTime.Now.Ticks);
	}
	/// <summary>
	/// Mix runs only while m_learningRate is positive.
	/// </summary>
	public void IterateStep(int count){
		for (int i = 0; i < count; i++) {
			Step (.75f);
			if (m_learningRate > 0) {
				Mix ();
			}
		}
	}
	/// <summary>
	/// Not called by Iterate; each round refines with the default step .5.
	/// </summary>
	public void IterateRefine(int count){
		for (int i = 0; i < count; i++) {
			Refine (m_refineDegrees, m_refineScale);
		}
	}
	public void IterateEnd(){
		if (m_collection.Length < 4) {
			return;
		}
		Array.Sort (m_collection, (x, y) => x.error.CompareTo (y.error));

		// After the ascending sort the last elements are the worst, so p blends the two worst and
		// q and r fold in the third and fourth worst.
		var p = FullAttrib(TransSeq.Lerp(m_collection[m_collection.Length -1], m_collection[m_collection.Length - 2], .5f));
		var q = FullAttrib(TransSeq.Lerp(p, m_collection[m_collection.Length - 3], 2f/3f));
		var r = FullAttrib(TransSeq.Lerp(q, m_collection[m_collection.Length - 4], 3f/4f));
		// Appends the three blends, sorts, then truncates, so a blend survives only by beating an
		// existing entry and the three worst are dropped.
		Array.Resize (ref m_collection, m_collection.Length +3);
		m_collection[m_collection.Length - 1] = p;
		m_collection[m_collection.Length - 2] = q;
		m_collection[m_collection.Length - 3] = r;
		Array.Sort (m_collection, (x, y) => x.error.CompareTo (y.error));
		Array.Resize (ref m_collection, m_collection.Length -3);
		// The range is reset only here, after truncation.
		TransSeq.m_maxError = m_collection [m_collection.Length - 1].error;
		TransSeq.m_minError = m_collection [0].error;
		ApplyToTrans (m_collection [0]);
		Console.Log (TransSeq.m_minError.ToString("0.000000000")+"\t"+TransSeq.m_maxError.ToString("0.000000000"));
	}
	/// <summary>
	/// Smallest and largest of all three angle components of stage index (0, 1, any other value
	/// meaning 2) over candidates with error at most maxerror; with none qualifying it returns
	/// (99999, -99999).
	/// </summary>
	public Vector2 GetAnglesZ(float maxerror, int index = 0){
		float min = 99999f;
		float max = -99999f;
		for (int i = 0; i < m_collection.Length; i++) {
			if (m_collection [i].error <= maxerror) {
				var v = (index == 0 ? m_collection [i].rotZ0: (index == 1 ? m_collection [i].rotZ1: m_collection [i].rotZ2));
				if (v.x < min) {
					min = v.x;
				}
				if (v.x > max) {
					max = v.x;
				}
				if (v.y < min) {
					min = v.y;
				}
				if (v.y > max) {
					max = v.y;
				}
				if (v.z < min) {
					min = v.z;
				}
				if (v.z > max) {
					max = v.z;
				}
			}
		}
		return new Vector2(min, max);
	}
	/// <summary>
	/// Smallest and largest x scale of the chosen stage among qualifying candidates; max starts at
	/// 0, so with none qualifying the result is (99999, 0).
	/// </summary>
	public Vector2 GetScaleX(float maxerror, int index = 0){
		float min = 99999f;
		float max = 0f;
		for (int i = 0; i < m_collection.Length; i++) {
			if (m_collection [i].error <= maxerror) {
				var v = index == 0 ? m_collection [i].scaX0: (index == 1 ? m_collection [i].scaX1: m_collection [i].scaX2);
				if (v < min) {
					min = v;
				}
				if (v > max) {
					max = v;
				}
			}
		}
		return new Vector2(min, max);
	}
	/// <summary>
	/// Same as GetScaleX for the y scale.
	/// </summary>
	public Vector2 GetScaleY(float maxerror, int index = 0){
		float min = 99999f;
		float max = 0f;
		for (int i = 0; i < m_collection.Length; i++) {
			if (m_collection [i].error <= maxerror) {
				var v = index == 0 ? m_collection [i].scaY0: (index == 1 ? m_collection [i].scaY1: m_collection [i].scaY2);
				if (v < min) {
					min = v;
				}
				if (v > max) {
					max = v;
				}
			}
		}
		return new Vector2(min, max);
	}
}
