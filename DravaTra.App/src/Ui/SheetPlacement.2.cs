/*
 * Sheet positions; both sheet views shown here open with Center.
 */
using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Ui;

public enum SheetPlacement { Right, Left, Center }
