/*
 * Shows a kart color as an icon. An id of "0" shows the default container; any other id shows the
 * colored container, with its three slots tinted from the color's hex strings.
 */
using UnityEngine;

public class ColorIconTextures : MonoBehaviour {
	public UISprite m_crossSprite;
	public Transform m_defaultContainer;
	public Transform m_coloredContainer;
	public UISprite[] m_slots;

	public void SetTextureColor(KartColor kColor) {
		if (m_crossSprite != null)
			m_crossSprite.gameObject.SetActive(false);

		if (kColor.id == "0") {
			NGUITools.SetActive(m_defaultContainer.gameObject, true);
			NGUITools.SetActive(m_coloredContainer.gameObject, false);
		} else {
			NGUITools.SetActive(m_defaultContainer.gameObject, false);
			NGUITools.SetActive(m_coloredContainer.gameObject, true);

			Color colorFromHex;
			// A string that fails to parse leaves that slot's previous color, and m_slots needs at
			// least three entries.
			if (ColorUtility.TryParseHtmlString(kColor.color1_Color, out colorFromHex))
				m_slots[0].color = colorFromHex;
			if (ColorUtility.TryParseHtmlString(kColor.color2_Color, out colorFromHex))
				m_slots[1].color = colorFromHex;
			if (ColorUtility.TryParseHtmlString(kColor.color3_Color, out colorFromHex))
				m_slots[2].color = colorFromHex;
		}
	}
}
