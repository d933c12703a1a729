namespace Garvora.Print.Label;

/// <summary>Where labels print: an A4 sheet of stickers or a thermal label printer.</summary>
public enum LabelOutput { Sheet, Thermal }

/// <summary>What a label shows: a warehouse label (no price), a price tag, a shelf label.</summary>
public enum LabelTemplate { Warehouse, Price, Shelf }

/// <summary>The barcode kind on a label; <see cref="Auto"/> picks from the code's digits.</summary>
public enum Symbology { Auto, Code128, Ean13, Ean8, UpcA }
