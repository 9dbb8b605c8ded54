using UnityEngine;

public class Colors {

	public static Material bg = ColorGroup.MatFromString("#3A342F"); // Background color

	public static Material emptyBlock = ColorGroup.MatFromString("#4E463F"); // The gray block without any skin

	public static Material emptyShadow = ColorGroup.MatFromString("#2D2926"); // The border of the gray block without any skin

	/// <summary>
	/// Each group's four hex strings are, in order, the brighter, darker, pattern and pattern-edge
	/// colours; the trail reuses the brighter one.
	/// </summary>
	public static ColorGroup red  = new ColorGroup("#a22929",  "#7b1e1e", "#8c2222", "#631717");
	public static ColorGroup red2 = new ColorGroup("#E3295E",  "#B3224B", "#CC2554", "#9C1C40");
	public static ColorGroup pink = new ColorGroup("#A22974",  "#7A1F57", "#8A2262", "#5E1743");
	public static ColorGroup pink2= new ColorGroup("#7D26EF",  "#5E1DBA", "#6A21D1", "#4C1896");
	
	public static ColorGroup purple = new ColorGroup("#531880",  "#391058", "#4b1573", "#3b115a");
	
	public static ColorGroup blue  = new ColorGroup("#27409c",  "#1d3179", "#213786", "#1b2b67");
	public static ColorGroup blue2 = new ColorGroup("#3873E0",  "#2754A3", "#2F64BF", "#1F4587");

	public static ColorGroup green  = new ColorGroup("#2ACC38",  "#1C9626", "#24AF30", "#178220");
	public static ColorGroup green2 = new ColorGroup("#1e7d29",  "#18561f", "#1a6d24", "#14541c");
	public static ColorGroup leaf   = new ColorGroup("#6a792c",  "#576325", "#5A6625", "#454F1C");

	public static ColorGroup yellow = new ColorGroup("#d2b732",  "#af992b", "#D1A932", "#B5922B");
	
	public static ColorGroup orange = new ColorGroup("#d06c18",  "#ab5a15", "#AF5B16", "#914A0F");
	
	public static ColorGroup gold = new ColorGroup("#F6B62C",  "#F7981B", "#DC821E", "#BD6B0E");
	

}

/// <summary>
/// A colorgroup that can be used for the block colors or name colors
/// Each copy has the same material because materials arent cloned when colorgroup is copied
/// </summary>
public class ColorGroup {
	public Material brighter { get; private set; }// Brighter color
	public Material darker { get; private set; }  // darker color
	public Material pattern { get; private set; } // Pattern color
	public Material patternEdge { get; private set; } // Pattern color when its on the edge
	public Material line { get; private set; } // The trail color
	
	public ColorGroup(string _brighter, string _darker, string _pattern, string _patternEdge){
		// create new materials
		brighter = MatFromString(_brighter);
		darker = MatFromString(_darker);
		pattern = MatFromString(_pattern);
		patternEdge = MatFromString(_patternEdge);
		// The trail uses the brighter colour but is built from the line material rather than the
		// block material.
		line = MatFromString(_brighter, Materials.self.lineMat);

	}

	/// <summary>
	/// An unparsable string leaves the colour black, since TryParseHtmlString's result is not
	/// checked.
	/// </summary>
	public static Material MatFromString(string str, Material customMat = null){
		Color c = Color.black;
		ColorUtility.TryParseHtmlString(str, out c);
		
		// Builds on Materials.self, so this must run after that instance exists; the static groups
		// above depend on this ordering.
		return new Material(customMat == null ? Materials.self.blockMat : customMat) {color = c};
	}
}
