/*
 * Banner tones and button kinds; Primary marks the save and confirm buttons.
 */
using DravaTra.App.Strings;
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Ui;

public enum BannerTone { Info, Warning, Error, Success }

public enum ButtonKind { Normal, Primary, Danger }
