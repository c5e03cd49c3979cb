/*
 * Searches by random sampling for local poses of six transforms that carry each input point onto
 * its paired output point. Every candidate is written onto the transforms by ApplyToTrans and only
 * then scored by GetError, which reads the resulting world positions, so those two calls must run
 * in that order. GenerateRandoms fills and sorts the population, Iterate repeatedly replaces its
 * worse part with fresh samples, and Mix can then pull that part toward the best candidate.
 */
using UnityEngine;
using System;

public class TransRegression : MonoBehaviour {

	[Serializable]
	public class TSeq{
		public string name = "--";
		public float m_error;
		public class T{
			public Vector3 localPosition = Vector3.zero;
			public Vector3 localEulerAngles = Vector3.zero;
			public Vector3 localScale = Vector3.one;
		}
		public T[] t = new T[6];

		/// <summary>
		/// Every construction resets the shared static error range, which is why Mix() restores it
		/// before each blend.
		/// </summary>
		public TSeq(){
			error = 999999f;
			t = new T[6];
			m_minError = 100000000000f;
			m_maxError = 0;
		}

		public float error{
			get{ return m_error; }
			// The name mirrors the error with eight decimals, so each serialized entry shows its
			// score.
			set{ m_error = value; name = value.ToString ("0.00000000"); }
		}
		/// <summary>
		/// Shared by all candidates and used by Mix to normalise an error into 0..1.
		/// </summary>
		public static float m_minError = 100000000000f;
		public static float m_maxError;
	}

	public Transform[] m_ins;
	public Transform[] m_outs;

	public Transform m_t0;
	public Transform m_t1;
	public Transform m_t2;
	public Transform m_t3;
	public Transform m_t4;
	public Transform m_t5;

	public bool m_mix;

	public TSeq[] m_collection;
	/// <summary>
	/// Each range is (min, max) for Random.Range: positions cover x and y, rotation is about z
	/// only, in degrees.
	/// </summary>
	public Vector2 m_position = new Vector2 (-10f, 10f);
	public Vector2 m_rotation = new Vector2 (-180f, 180f);
	public Vector2 m_scale = new Vector2 (0f, 10f);
	public int m_maxIters = 100;
	public float m_learningRate = .5f;
	/// <summary>
	/// Fraction of the sorted population kept each round, e.g. .5 of 100 keeps indices 0..49; Mix
	/// also uses it as its threshold.
	/// </summary>
	public float m_substRate = .5f;
	public int m_count = 100;
	static void ResetTransform(Transform t){		
		t.localPosition = Vector3.zero;
		t.localEulerAngles = Vector3.zero;
		t.localScale = Vector3.one;
	}

	[ContextMenu("Reset Widgets")]
	public void ResetWidgets(){
		foreach (var p in new Transform[] {m_t0, m_t1, m_t2, m_t3, m_t4, m_t5 }) {
			ResetTransform (p);
		}
	}
	public static void ApplyToTrans(Transform s, TSeq.T t){
		s.localPosition = t.localPosition;
		s.localEulerAngles = t.localEulerAngles;
		s.localScale = t.localScale;
	}
	public void ApplyToTrans(TSeq s){
		var olds = new Transform[]{ m_t0, m_t1, m_t2, m_t3, m_t4, m_t5,};
		for (int i = 0; i < olds.Length; i++) {
			ApplyToTrans (olds [i], s.t [i]);
		}
	}
	/// <summary>
	/// Lower is better: a size penalty on every pose plus the squared gaps between paired points;
	/// leaves the error unchanged if the point arrays are bad.
	/// </summary>
	public void GetError(TSeq s){
		if ((m_ins.Length < 1) || (m_outs.Length < 1) || (m_ins.Length != m_outs.Length)) {
			Console.LogError ("TransRegression: get your points arrays fixed, please.");
			return;
		}
		float error = 0f;
		for (int i = 0; i < s.t.Length; i++) {
			error += s.t [i].localPosition.sqrMagnitude;	
			// Angles are converted to radians before squaring, so a 180° turn adds π², about 9.87.
			error += (s.t [i].localEulerAngles / Mathf.Rad2Deg).sqrMagnitude;	
			error += s.t [i].localScale.sqrMagnitude;	
		}
		for (int i = 0; i < m_ins.Length; i++) {
			if ((m_ins [i] == null) || (m_outs [i] == null)) {
				Console.LogError ("TransRegression: get your points arrays fixed, please.");
				return;
			}
			error += (m_ins [i].position - m_outs [i].position).sqrMagnitude;
		}
		s.error = error;
	}
	/// <summary>
	/// Draws one candidate from the configured ranges, applies it and scores it.
	/// </summary>
	public TSeq Randomize(){
		TSeq t = new TSeq ();
		t.t = new TSeq.T[6];
		for (int i = 0; i < t.t.Length; i++) {
			t.t [i] = new TSeq.T () {
				localPosition = new Vector3 (UnityEngine.Random.Range (m_position.x, m_position.y), UnityEngine.Random.Range (m_position.x, m_position.y), 0f),
				localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(m_rotation.x, m_rotation.y)),
				localScale = new Vector3(UnityEngine.Random.Range(m_scale.x, m_scale.y), UnityEngine.Random.Range(m_scale.x, m_scale.y), 1f),
			};
		}
		ApplyToTrans (t);
		GetError (t);
		return t;
	}
	[ContextMenu("Generate Randoms")]
	public void GenerateRandoms(){
		m_collection = new TSeq[m_count];	
		// Seeds from the clock's tick count, cast to int, so each run draws differently.
		UnityEngine.Random.InitState ((int)DateTime.Now.Ticks);
		for (int i = 0; i < m_collection.Length; i++) {
			m_collection [i] = Randomize ();
		}
		// Ascending error puts the best candidate at index 0 and the worst last.
		Array.Sort (m_collection, (x, y) => x.m_error.CompareTo (y.m_error));
		TSeq.m_maxError = m_collection [m_collection.Length - 1].error;
		TSeq.m_minError = m_collection [0].error;
	}
	[ContextMenu("Iterate")]
	public void Iterate(){
		// With m_substRate .5 and 100 entries, index is 50, so slots 50..99 are redrawn each
		// round.
		int index = Mathf.RoundToInt (m_substRate * m_collection.Length);
		Console.Log (index);
		Array.Sort (m_collection, (x, y) => x.m_error.CompareTo (y.m_error));
		for (int i = 0; i < m_maxIters; i++) {
			for (int j = index; j < m_collection.Length; j++) {
				m_collection [j] = Randomize ();
			}
			Array.Sort (m_collection, (x, y) => x.m_error.CompareTo (y.m_error));
			TSeq.m_maxError = m_collection [m_collection.Length - 1].error;
			TSeq.m_minError = m_collection [0].error;
		}
		if (m_mix) {
			Mix ();
		}
	}
	public TSeq Mix(TSeq t0, TSeq t1, float x, float rate){
		// k*x equals the normalised error minus x, floored at 0; with x .5 and normalised error .8
		// the result lies .3 of the way from t0 toward t1.
		float k = Mathf.Max ((Mathf.InverseLerp (TSeq.m_minError, TSeq.m_maxError, t1.error) - x) / x, 0f);
		TSeq t = new TSeq ();
		t.t = new TSeq.T[6];
		for (int i = 0; i < t.t.Length; i++) {
			t.t [i] = new TSeq.T () {
				localPosition = Vector3.LerpUnclamped(t0.t [i].localPosition, t1.t [i].localPosition, k * x),
				localEulerAngles = Quaternion.LerpUnclamped(Quaternion.Euler(t0.t [i].localEulerAngles), Quaternion.Euler(t1.t [i].localEulerAngles), k * x).eulerAngles,
				localScale = Vector3.LerpUnclamped(t0.t [i].localScale, t1.t [i].localScale, k * x),
			};
		}
		ApplyToTrans (t);
		GetError (t);
		return t;
	}
	public void Mix(){
		Array.Sort (m_collection, (x, y) => x.m_error.CompareTo (y.m_error));
		TSeq.m_maxError = m_collection [m_collection.Length - 1].error;
		TSeq.m_minError = m_collection [0].error;
		int index = Mathf.RoundToInt (m_substRate * m_collection.Length);
		// Saved because each TSeq built inside Mix resets the statics, which the next blend's
		// normalisation needs.
		float maxError = TSeq.m_maxError, minError = TSeq.m_minError;
		for (int i = index; i < m_collection.Length; i++) {
			TSeq.m_maxError = maxError;
			TSeq.m_minError = minError;
			// Every entry from index onward is rebuilt between the best candidate and itself.
			m_collection[i] = Mix(m_collection[0], m_collection[i], m_substRate, m_learningRate);
		}
	}
}
