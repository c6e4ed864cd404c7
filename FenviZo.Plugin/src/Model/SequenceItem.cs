/*
 * A bindable sequence entry whose Duration is raised to Minduration when set lower and ignored
 * when set above 36,000,000. It also has selection and focus flags that raise change notifications
 * only on a real change.
 */
namespace FenviZo.Plugin.Model;
public class SequenceItem:ItemModel
{
	int minDuration = 1;
    /// <summary>
    /// Changing the minimum does not re-clamp a Duration that is already stored.
    /// </summary>
    public int Minduration 
	{
		get => minDuration;
		set => SetProperty(ref minDuration, value);
	}
    public int Duration 
	{
		get => duration;
        set
        {
			// For example, with the minimum at 1, setting 0 stores 1, while setting 36,000,001
			// keeps the old duration instead of capping it.
			if(value < minDuration)
			{
				value = minDuration;
			}
			if (duration != value)
			{
				if(value <= 36000000)
				{
					SetProperty(ref duration, value);
				}
			}
        }
	}

    /// <summary>
    /// Starts at 0, which is below the default minimum of 1, until Duration is first set.
    /// </summary>
    private int duration;

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // Returning early on an equal value avoids redundant notifications to bound views.
            if (isSelected == value)
                return;

            isSelected = value;
            RaisePropertyChanged();
        }
    }
    private bool isSelected;
    public bool IsFocused
    {
        get => isFocused;
        set
        {
            if (isFocused == value)
                return;

            isFocused = value;
            RaisePropertyChanged();
        }
    }
    private bool isFocused;
}
