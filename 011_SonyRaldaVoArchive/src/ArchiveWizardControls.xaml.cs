/*
 * Holds bindable navigation state for the wizard buttons. Each flag except IsReadyForNext has a
 * negated twin that shares its backing field, and any change raises notifications for both names
 * so bindings to either side update. The constructor makes the control its own DataContext so its
 * XAML binds directly to these properties.
 */
using System.ComponentModel;
using System.Windows;

namespace Sony.RaldaVo.Archive {
  public partial class ArchiveWizardControls : System.Windows.Controls.UserControl, INotifyPropertyChanged {
    private bool isFirstPage = false;
    private bool isLastPage = false;
    private bool isOnlyPage = false;
    private bool isReadyForNext = true;

    public bool IsFirstPage {
      get { return isFirstPage; }
      set {
        if (isFirstPage != value) {
          isFirstPage = value;
          OnPropertyChanged("IsFirstPage", "IsNotFirstPage");
        }
      }
    }

    public bool IsNotFirstPage {
      get { return ! isFirstPage; }
      set {
        // Setting the negation to a value equal to the field is a real change. With isFirstPage
        // false, assigning IsNotFirstPage = false makes isFirstPage true.
        if (isFirstPage == value) {
          isFirstPage = ! value;
          OnPropertyChanged("IsFirstPage", "IsNotFirstPage");
        }
      }
    }

    public bool IsLastPage {
      get { return isLastPage; }
      set {
        if (isLastPage != value) {
          isLastPage = value;
          OnPropertyChanged("IsLastPage", "IsNotLastPage");
        }
      }
    }

    public bool IsNotLastPage {
      get { return ! isLastPage; }
      set {
        if (isLastPage == value) {
          isLastPage = ! value;
          OnPropertyChanged("IsLastPage", "IsNotLastPage");
        }
      }
    }

    public bool IsOnlyPage {
      get { return isOnlyPage; }
      set {
        if (isOnlyPage != value) {
          isOnlyPage = value;
          OnPropertyChanged("IsOnlyPage", "IsNotOnlyPage");
        }
      }
    }

    public bool IsNotOnlyPage {
      get { return ! isOnlyPage; }
      set {
        if (isOnlyPage == value) {
          isOnlyPage = ! value;
          OnPropertyChanged("IsOnlyPage", "IsNotOnlyPage");
        }
      }
    }

    public bool IsReadyForNext {
      get { return isReadyForNext; }
      set {
        if (isReadyForNext != value) {
          isReadyForNext = value;
          OnPropertyChanged("IsReadyForNext");
        }
      }
    }

    public ArchiveWizardControls() {
      InitializeComponent();
      DataContext = this;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copies the handler to a local first, so an unsubscribe between the null check and the calls
    /// cannot null it. It then raises one event per name, in order.
    /// </summary>
    protected void OnPropertyChanged(params string[] propertyNames) {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        foreach (string p in propertyNames)
          handler(this, new PropertyChangedEventArgs(p));
      }
    }
  }
}
