/*
 * Shows a migration notice. Only trail-key results are handled; they fill the TrailKey panel with
 * a month count and a next payment date.
 */
using UnityEngine;
using A2m.Server;

public class UIMigrationNotification : UIAbstractCategoricalNotification<MigrationResult> {
    private const string CATEGORY_TRAIL_KEY = "TrailKey";

    private const string TRAIL_KEY_MONTHS_FRMT = "{0} Months";
    /// <summary>
    /// MM/dd/yy prints the expiry as a two-digit month, day and year.
    /// </summary>
    private const string TRAIL_KEY_EXPIRY_FRMT = "Next Payment Date: {0:MM/dd/yy}";

    protected override void PopulateCategoryContainer(MigrationResult result) {
        // Any other MigrationResult subtype only logs, and every panel stays hidden from the base
        // Start.
        if (result is TrailKeyMigrationResult) {
            ShowTrailKey((TrailKeyMigrationResult) result);
        } else {
            Debug.Log("Unknown migration notication");
        }
    }

    private void ShowTrailKey(TrailKeyMigrationResult result) {
        if (Debug.isDebugBuild) {
            Debug.Log("Showing notification for trail key migration:: " + result);
        }

        UIContainer trailKeyContainer = GetCategoryContainer(CATEGORY_TRAIL_KEY);
        if (trailKeyContainer == null) {
            return;
        }

        ShowCategoryContainer(trailKeyContainer);

        UILabel textMonths = transform.FindChild("TrailKey/TextMonths").GetComponent<UILabel>();
        UILabel textExpiry = transform.FindChild("TrailKey/TextExpiry").GetComponent<UILabel>();
        
        // With Months set to 6, the label reads "6 Months".
        textMonths.SetText(string.Format(TRAIL_KEY_MONTHS_FRMT, result.Months));
        textExpiry.SetText(string.Format(TRAIL_KEY_EXPIRY_FRMT, result.Expiry));
    }
}
