/*
 * Wires MVVM Light's SimpleIoc in as the common service locator and registers
 * WallPaperTipViewModel, which the property of the same name resolves through
 * ServiceLocator.Current. The constructor must run before that property is read.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Windows;

namespace SuperDesktop.ViewModels
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<WallPaperTipViewModel>();
        }

        public static ViewModelLocator Instance
        {
            get
            {
                // A new Lazy is built on each access and read at once, so nothing is cached. Every
                // call looks up the "Locator" application resource again and yields null if it is
                // missing or of another type.
                return new Lazy<ViewModelLocator>(
                    () => Application.Current.TryFindResource("Locator") as ViewModelLocator).Value;
            }
        }

        public WallPaperTipViewModel WallPaperTipViewModel =>
            ServiceLocator.Current.GetInstance<WallPaperTipViewModel>();

        public static void Cleanup()
        {
        }
    }
}
