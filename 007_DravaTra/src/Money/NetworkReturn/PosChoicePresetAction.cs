namespace DravaTra.Money.NetworkReturn;

public enum PosChoicePresetAction { }
