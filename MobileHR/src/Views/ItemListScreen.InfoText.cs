/*
 * Builds the explanatory text and optional read-more link shown above the item list, then sizes
 * the page's two stacks for orientation and screen class. SetInfoLabel reads the page's PageType
 * and Title plus the currently selected profile, and writes InfoText and ReadMoreLink. For
 * health-record pages it picks a record-type explanation worded for whose record is shown. For
 * organisation, year and recent-upload pages it writes a short "showing items" line. It then
 * raises change notifications on the UI thread so bindings pick up the new values. The orientation
 * overrides only adjust padding on aboutStack and itemStack and share no state with the text
 * logic.
 */
using System.Linq;
using MobileHR.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Views
{
    public partial class ItemListScreen : PatientBaseScreen
    {
        /// <summary>
        /// Recomputes InfoText and ReadMoreLink from PageType, Title and App.SelectedProfile, so it
        /// must run after Title and PageType hold their final values for the page, and again
        /// whenever any of them changes. Text is chosen in two stages: first a pronoun category
        /// (Self, Male, Female or Other) from the profile, then a passage keyed on the exact Title
        /// string. When the title is not recognised, both properties end up empty rather than
        /// keeping the previous page's text. The method only assigns the properties; the UI learns
        /// of the change through the notifications queued at the end.
        /// </summary>
        private void SetInfoLabel()
        {
            // Both outputs are cleared first, so every path that matches nothing leaves empty
            // strings rather than stale text from an earlier call.
            InfoText = "";
            // The link is set only by the health-record titles below; organisation, year and
            // recent-upload pages always end with an empty link.
            ReadMoreLink = "";

            // Other is the fallback pronoun set, used when there is no selected profile or its
            // gender is neither of the two exact strings tested below.
            var recordType = RecordTypeEnum.Other;
            // Self is tested first, so a profile flagged as self gets second-person wording
            // whatever its gender. A null profile makes IsSelf null, and "?? false" turns that
            // into false, so the gender checks run and also see null, leaving Other. The gender
            // comparisons are exact and case-sensitive, so "male" or "MALE" also fall to Other.
            if (App.SelectedProfile?.IsSelf ?? false) recordType = RecordTypeEnum.Self;
            else if (App.SelectedProfile?.Gender == "Male") recordType = RecordTypeEnum.Male;
            else if (App.SelectedProfile?.Gender == "Female") recordType = RecordTypeEnum.Female;

            // Only health-record pages get record-type explanations and links; every other page
            // type goes to the else branch and receives a one-line description built from the
            // title.
            if (PageType == ItemListEnum.HealthRecords)
            {
                // Matching is an ordinal, case-sensitive string switch on the page title, so a
                // title must equal a case label character for character, including spaces and
                // hyphens, to get text. No default branch exists, so any other title leaves
                // InfoText and ReadMoreLink as the empty strings set above.
                switch (Title)
                {
                    // Pronoun-dependent cases use four separate if statements instead of else-if.
                    // recordType holds exactly one of the four values assigned above, so exactly
                    // one assignment fires per case. The link is then set unconditionally, since
                    // it does not depend on the profile.
                    case "Discharge Summary":
                        // The four variants of each passage differ only in pronouns and
                        // possessives (your, his, her, their). Changing the meaning of a passage
                        // means editing all four variants in step.
                        if (recordType == RecordTypeEnum.Self) InfoText = "Discharge summaries support your transfer from a hospital back to the care of your doctor. They capture details about your hospital stay, including the reason for admission, procedures performed, medications prescribed and follow-up actions recommended. When a hospital creates a discharge summary, it will be sent directly to your doctor and a copy may also be sent to your My Health Record.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "Discharge summaries support his transfer from a hospital back to the care of his doctor. They capture details about his hospital stay, including the reason for admission, procedures performed, medications prescribed and follow-up actions recommended. When a hospital creates a discharge summary, it will be sent directly to his doctor and a copy may also be sent to his My Health Record.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "Discharge summaries support her transfer from a hospital back to the care of her doctor. They capture details about her hospital stay, including the reason for admission, procedures performed, medications prescribed and follow-up actions recommended. When a hospital creates a discharge summary, it will be sent directly to her doctor and a copy may also be sent to her My Health Record.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "Discharge summaries support their transfer from a hospital back to the care of their doctor. They capture details about their hospital stay, including the reason for admission, procedures performed, medications prescribed and follow-up actions recommended. When a hospital creates a discharge summary, it will be sent directly to their doctor and a copy may also be sent to their My Health Record.";
                        // The link is the same for every pronoun variant and is assigned after the
                        // if-chain, so it is set even if none of the four branches were to match.
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/howtos/discharge-summaries";
                        break;
                    // Same four-way pronoun pattern as the discharge summary case, with a single
                    // shared link.
                    case "Event Summary":
                        if (recordType == RecordTypeEnum.Self) InfoText = "An event summary captures information about significant healthcare events that are relevant to your ongoing care. An event summary could be submitted by an after-hours GP clinic, an emergency department, an outpatient clinic, a community pharmacy or an allied health clinic.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "An event summary captures information about significant healthcare events that are relevant to his ongoing care. An event summary could be submitted by an after-hours GP clinic, an emergency department, an outpatient clinic, a community pharmacy or an allied health clinic.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "An event summary captures information about significant healthcare events that are relevant to her ongoing care. An event summary could be submitted by an after-hours GP clinic, an emergency department, an outpatient clinic, a community pharmacy or an allied health clinic.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "An event summary captures information about significant healthcare events that are relevant to their ongoing care. An event summary could be submitted by an after-hours GP clinic, an emergency department, an outpatient clinic, a community pharmacy or an allied health clinic.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/howtos/event-summaries";
                        break;
                    case "Specialist Letter":
                        if (recordType == RecordTypeEnum.Self) InfoText = "A\u00A0specialist letter\u00A0is a letter from your treating specialist back to your doctor. When a specialist writes a specialist letter, it will be sent directly to the referring doctor and a copy may also be sent to your My Health Record.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "A\u00A0specialist letter\u00A0is a letter from his treating specialist back to his doctor. When a specialist writes a specialist letter, it will be sent directly to the referring doctor and a copy may also be sent to his My Health Record.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "A\u00A0specialist letter\u00A0is a letter from her treating specialist back to her doctor. When a specialist writes a specialist letter, it will be sent directly to the referring doctor and a copy may also be sent to her My Health Record.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "A\u00A0specialist letter\u00A0is a letter from their treating specialist back to their doctor. When a specialist writes a specialist letter, it will be sent directly to the referring doctor and a copy may also be sent to their My Health Record.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/specialist-letters";
                        break;
                    // Two spellings of the title map to the same text and link, so a page titled
                    // either way shows this explanation. Adding a third spelling needs another
                    // case label here.
                    case "e-Referral":
                    case "eReferral":
                        if (recordType == RecordTypeEnum.Self) InfoText = "AA referral is a request for further diagnosis or treatment from one treating healthcare provider to another. The most common case is a referral from your doctor to a specialist. When your doctor writes a referral, it will be sent directly to the specialist and a copy may also be sent to your My Health Record.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "A referral is a request for further diagnosis or treatment from one treating healthcare provider to another. The most common case is a referral from his doctor to a specialist. When his doctor writes a referral, it will be sent directly to the specialist and a copy may also be sent to his My Health Record.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "A referral is a request for further diagnosis or treatment from one treating healthcare provider to another. The most common case is a referral from her doctor to a specialist. When her doctor writes a referral, it will be sent directly to the specialist and a copy may also be sent to her My Health Record.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "A referral is a request for further diagnosis or treatment from one treating healthcare provider to another. The most common case is a referral from their doctor to a specialist. When their doctor writes a referral, it will be sent directly to the specialist and a copy may also be sent to their My Health Record.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/howtos/ereferrals";
                        break;
                    // Here the possessive also starts the sentence, so the variants capitalise it
                    // (Your, His, Her, Their) rather than only swapping a mid-sentence word.
                    case "Shared Health Summary":
                        if (recordType == RecordTypeEnum.Self) InfoText = "Your shared health summary contains key summary information about your health status. Your doctor can create a shared health summary for you at any consultation. It may include information about your medical history, including medical conditions, medicines, immunisations, allergies and adverse reactions.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "His shared health summary contains key summary information about his health status. His doctor can create a shared health summary for him at any consultation. It may include information about his medical history, including medical conditions, medicines, immunisations, allergies and adverse reactions.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "Her shared health summary contains key summary information about her health status. Her doctor can create a shared health summary for her at any consultation. It may include information about her medical history, including medical conditions, medicines, immunisations, allergies and adverse reactions.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "Their shared health summary contains key summary information about their health status. Their doctor can create a shared health summary for them at any consultation. It may include information about their medical history, including medical conditions, medicines, immunisations, allergies and adverse reactions.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/howtos/shared-health-summaries";
                        break;
                    // Wording depends on the profile, and both the pronoun and the verb form
                    // change between variants (wants/want, dies/die).
                    case "Australian Organ Donor Register":
                        if (recordType == RecordTypeEnum.Self) InfoText = "The Australian Organ Donor Register is the national register which records your decision about whether you want to donate your organs after you die, including which organs and tissue you want to donate.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "The Australian Organ Donor Register is the national register which records his decision about whether he wants to donate his organs after he dies, including which organs and tissue he wants to donate.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "The Australian Organ Donor Register is the national register which records her decision about whether she wants to donate her organs after she dies, including which organs and tissue she want to donate.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "The Australian Organ Donor Register is the national register which records their decision about whether they want to donate their organs after they die, including which organs and tissue you want to donate.";
                        ReadMoreLink = "https://developer.digitalhealth.gov.au/products/australian-organ-donor-register";
                        break;
                    // One of the cases whose text does not depend on recordType. InfoText is
                    // assigned directly, so the pronoun category computed above is ignored here.
                    case "Australian Immunisation Register":
                        // A single passage serves every profile because it describes the register
                        // itself rather than the person whose record is shown.
                        InfoText = "The Australian Immunisation Register is a national register that records vaccinations given to people of all ages in Australia. It records vaccinations administered through general practice and community clinics, including vaccines funded under the National Immunisation Program and privately funded vaccinations.";
                        ReadMoreLink = "https://developer.digitalhealth.gov.au/products/australian-immunisation-register";
                        break;
                    // Pathology and diagnostic imaging share one read-more link but have separate
                    // descriptions.
                    case "Pathology Report":
                        InfoText = "A pathology report contains test results, which may include blood tests, urine tests, biopsies and other tests.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/view-pathology-and-diagnostic-imaging-reports";
                        break;
                    // Like pathology, this text is profile-independent.
                    case "Diagnostic Imaging Report":
                        InfoText = "A diagnostic imaging report contains a radiologist’s report on the results of X-rays, CT scans, ultrasounds and other diagnostic images.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/view-pathology-and-diagnostic-imaging-reports";
                        break;
                    // Singular and plural title spellings both land here, so either form of the
                    // page title shows the same explanation.
                    case "Personal Health Note":
                    case "Personal Health Notes":
                        if (recordType == RecordTypeEnum.Self) InfoText = "Personal health notes allow you to write and store notes about your health. Your personal health notes can’t be seen by your healthcare providers.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "Personal health notes allow him to write and store notes about him health. His personal health notes can’t be seen by his healthcare providers.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "Personal health notes allow her to write and store notes about her health. Her personal health notes can’t be seen by her healthcare providers.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "Personal health notes allow them to write and store notes about their health. Their personal health notes can’t be seen by their healthcare providers.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-or-update-personal-information";
                        break;
                    // Two title variants for the custodian record share one set of passages. These
                    // passages repeat the opening sentence of the advance care planning case
                    // below, so edits to that wording may need to be made in both places.
                    case "Advance Care Directive Custodian Record":
                    case "Advance Care Document Custodian":
                        if (recordType == RecordTypeEnum.Self) InfoText = "An advance care plan is a document to tell your doctors or family about how you want to be treated if you can no longer speak for yourself or make your own decisions. A custodian is someone who holds onto your advance care plan. The custodian record provides information about the custodian so that your doctors can reach them should the need arise.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "An advance care plan is a document to tell his doctors or family about how he wants to be treated if he can no longer speak for himself or make his own decisions. A custodian is someone who holds onto his advance care plan. The custodian record provides information about the custodian so that his doctors can reach them should the need arise.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "An advance care plan is a document to tell her doctors or family about how she want to be treated if she can no longer speak for herself or make her own decisions. A custodian is someone who holds onto her advance care plan. The custodian record provides information about the custodian so that her doctors can reach them should the need arise.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "An advance care plan is a document to tell their doctors or family about how they want to be treated if they can no longer speak for themself or make their own decisions. A custodian is someone who holds onto their advance care plan. The custodian record provides information about the custodian so that their doctors can reach them should the need arise.";
                        ReadMoreLink = "https://developer.digitalhealth.gov.au/products/advance-care-document-custodian";
                        break;
                    // Kept separate from the custodian case: it shares the opening sentence but
                    // ends with a different closing sentence and uses a different link.
                    case "Advance Care Planning Document":
                        if (recordType == RecordTypeEnum.Self) InfoText = "An advance care plan is a document to tell your doctors or family about how you want to be treated if you can no longer speak for yourself or make your own decisions. They are sometimes called a ‘living will’.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "An advance care plan is a document to tell his doctors or family about how he wants to be treated if he can no longer speak for himelf or make his own decisions. They are sometimes called a ‘living will’.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "An advance care plan is a document to tell her doctors or family about how she wants to be treated if yshe can no longer speak for herself or make her own decisions. They are sometimes called a ‘living will’.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "An advance care plan is a document to tell their doctors or family about how they want to be treated if they can no longer speak for themself or make their own decisions. They are sometimes called a ‘living will’.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-advance-care-plan";
                        break;
                    // The three child-development cases that follow (measurements, questionnaire,
                    // achievements) all point to the same read-more link, each with its own
                    // pronoun-varied passage.
                    case "Consumer Entered Measurements":
                        if (recordType == RecordTypeEnum.Self) InfoText = "Consumer entered measurements allow you to track your child’s growth, including their height, weight and head circumference. A healthcare provider should ideally take these measurements.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "Consumer entered measurements allow him to track his child’s growth, including their height, weight and head circumference. A healthcare provider should ideally take these measurements.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "Consumer entered measurements allow her to track her child’s growth, including their height, weight and head circumference. A healthcare provider should ideally take these measurements.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "Consumer entered measurements allow them to track their child’s growth, including their height, weight and head circumference. A healthcare provider should ideally take these measurements.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/track-your-childs-development";
                        break;
                    // The passage names the states where the questionnaire applies. That
                    // restriction lives only in this display text; nothing in this method checks
                    // it.
                    case "Child Parent Questionnaire":
                        if (recordType == RecordTypeEnum.Self) InfoText = "Also known as a Health Check Assessment Schedule, a Child Parent Questionnaire helps you to think about and record health information for your child (currently only available for New South Wales and Tasmania).";
                        if (recordType == RecordTypeEnum.Male) InfoText = "Also known as a Health Check Assessment Schedule, a Child Parent Questionnaire helps him to think about and record health information for his child (currently only available for New South Wales and Tasmania).";
                        if (recordType == RecordTypeEnum.Female) InfoText = "Also known as a Health Check Assessment Schedule, a Child Parent Questionnaire helps her to think about and record health information for her child (currently only available for New South Wales and Tasmania).";
                        if (recordType == RecordTypeEnum.Other) InfoText = "Also known as a Health Check Assessment Schedule, a Child Parent Questionnaire helps them to think about and record health information for their child (currently only available for New South Wales and Tasmania).";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/track-your-childs-development";
                        break;
                    // Same pronoun pattern; this passage states that providers cannot view these
                    // entries, which is display text only.
                    case "Consumer Entered Achievements":
                        if (recordType == RecordTypeEnum.Self) InfoText = "Consumer entered achievements offer a way to record your child’s developmental milestones, e.g. your child’s first words or first steps. Healthcare providers can’t view these.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "Consumer entered achievements offer a way to record his child’s developmental milestones, e.g. his child’s first words or first steps. Healthcare providers can’t view these.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "Consumer entered achievements offer a way to record her child’s developmental milestones, e.g. her child’s first words or first steps. Healthcare providers can’t view these.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "Consumer entered achievements offer a way to record their child’s developmental milestones, e.g. their child’s first words or first steps. Healthcare providers can’t view these.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/track-your-childs-development";
                        break;

                    // The "PHS" and "SHS" prefixes are matched literally as part of the title
                    // string. This case and the "PHS Medications" case share the same read-more
                    // link.
                    case "PHS Allergies":
                        if (recordType == RecordTypeEnum.Self) InfoText = "This section shows allergies and adverse reactions that you or your representatives have added in the personal health summary in your My Health Record. Using a personal health summary, you can share information like allergies, adverse reactions and medications with your healthcare providers.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "This section shows allergies and adverse reactions that him or his representatives have added in the personal health summary in his My Health Record. Using a personal health summary, he can share information like allergies, adverse reactions and medications with his healthcare providers.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "This section shows allergies and adverse reactions that she or her representatives have added in the personal health summary in her My Health Record. Using a personal health summary, she can share information like allergies, adverse reactions and medications with her healthcare providers.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "This section shows allergies and adverse reactions that they or their representatives have added in the personal health summary in their My Health Record. Using a personal health summary, they can share information like allergies, adverse reactions and medications with their healthcare providers.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-or-update-personal-information";
                        break;
                    // Differs from the "PHS Allergies" case in source: this text says the entries
                    // come from the doctor's shared summary rather than the person's own entries.
                    case "SHS Allergies":
                        if (recordType == RecordTypeEnum.Self) InfoText = "This section shows allergies and adverse reactions that your doctor has added to the shared health summary in your My Health Record.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "This section shows allergies and adverse reactions that his doctor has added to the shared health summary in his My Health Record.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "This section shows allergies and adverse reactions that her doctor has added to the shared health summary in her My Health Record.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "This section shows allergies and adverse reactions that their doctor has added to the shared health summary in their My Health Record.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/howtos/shared-health-summaries";
                        break;
                    // Confirmed and cancelled immunisations use the same read-more link and differ
                    // only in the description of the record state.
                    case "Confirmed Immunisations":
                        if (recordType == RecordTypeEnum.Self) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where your doctor has confirmed that you have taken the vaccine.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where his doctor has confirmed that he has taken the vaccine.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where her doctor has confirmed that she has taken the vaccine.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where their doctor has confirmed that they have taken the vaccine.";
                        ReadMoreLink = "https://www.humanservices.gov.au/individuals/services/medicare/australian-immunisation-register";
                        break;
                    // Mirrors the confirmed case with the reason for cancellation in place of
                    // confirmation.
                    case "Cancelled Immunisations":
                        if (recordType == RecordTypeEnum.Self) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where your doctor has cancelled the record because you didn’t take the vaccine as scheduled.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where his doctor has cancelled the record because he didn’t take the vaccine as scheduled.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where her doctor has cancelled the record because she didn’t take the vaccine as scheduled.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "This section shows vaccines that have been added to the Australian immunisation register where their doctor has cancelled the record because they didn’t take the vaccine as scheduled.";
                        ReadMoreLink = "https://www.humanservices.gov.au/individuals/services/medicare/australian-immunisation-register";
                        break;
                    // Shares its read-more link with the "PHS Allergies" and personal health note
                    // cases.
                    case "PHS Medications":
                        if (recordType == RecordTypeEnum.Self) InfoText = "This section shows medicines that you or your representatives have added to your personal health summary in your My Health Record. Using a personal health summary, you can share information like allergies, adverse reactions and medications with your healthcare providers.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "This section shows medicines that he or his representatives have added to his personal health summary in his My Health Record. Using a personal health summary, he can share information like allergies, adverse reactions and medications with his healthcare providers.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "This section shows medicines that she or her representatives have added to her personal health summary in her My Health Record. Using a personal health summary, she can share information like allergies, adverse reactions and medications with her healthcare providers.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "This section shows medicines that they or their representatives have added to their personal health summary in their My Health Record. Using a personal health summary, they can share information like allergies, adverse reactions and medications with their healthcare providers.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-or-update-personal-information";
                        break;
                    // The title contains a slash, and the switch matches it as a plain character
                    // in the string.
                    case "Prescriptions/Dispenses":
                        if (recordType == RecordTypeEnum.Self) InfoText = "This section lists medicines you have been prescribed by a doctor, or prescriptions dispensed by a pharmacist. Medicines are shown here when your doctor or pharmacist sends the information to your My Health Record.";
                        if (recordType == RecordTypeEnum.Male) InfoText = "This section lists medicines he has been prescribed by a doctor, or prescriptions dispensed by a pharmacist. Medicines are shown here when his doctor or pharmacist sends the information to his My Health Record.";
                        if (recordType == RecordTypeEnum.Female) InfoText = "This section lists medicines she has been prescribed by a doctor, or prescriptions dispensed by a pharmacist. Medicines are shown here when her doctor or pharmacist sends the information to her My Health Record.";
                        if (recordType == RecordTypeEnum.Other) InfoText = "This section lists medicines they have been prescribed by a doctor, or prescriptions dispensed by a pharmacist. Medicines are shown here when their doctor or pharmacist sends the information to their My Health Record.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-healthcare-professionals/howtos/medication-records";
                        break;
                    // Profile-independent text, like the register and report cases.
                    case "PBS Items":
                        InfoText = "This section lists medications using information from Medicare that a pharmacy sends to them when making Pharmaceutical Benefits Scheme (PBS) claims. Only medicines that are subsidised by the PBS are shown here.";
                        ReadMoreLink = "https://www.myhealthrecord.gov.au/for-you-your-family/whats-in-my-health-record";
                        break;
                    
                }
            }
            else
            {
                // For an organisation page the title is taken to be the organisation's name and is
                // wrapped in single quotes. For example, a title of "City Clinic" gives "Showing
                // all items uploaded by 'City Clinic'". An empty title still produces the
                // sentence, with empty quotes.
                if (PageType == ItemListEnum.Organisation) InfoText = $"Showing all items uploaded by '{Title}'";
                // For a year page the title is inserted unquoted. For example, a title of "2020"
                // gives "Showing all items uploaded in 2020".
                if (PageType == ItemListEnum.Year) InfoText = $"Showing all items uploaded in {Title}";
                // The six-month wording is a fixed string. It does not read any filter or range,
                // so it only stays accurate if the list shown for this page type really covers
                // that period. A PageType matching none of these three checks leaves InfoText
                // empty.
                if (PageType == ItemListEnum.Other) InfoText = "Showing all recent uploads in the last 6 months";
            }

            // Property assignments above happen on whatever thread called this method, but the
            // change notifications are queued to the UI thread. This keeps binding updates off
            // background threads, and it means bound views may refresh slightly after the method
            // returns rather than immediately.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Notifications are raised by literal property names, so renaming any of these
                // properties without updating these strings would silently stop the view from
                // refreshing that binding.
                OnPropertyChanged("InfoText");
                OnPropertyChanged("HasInfoText");
                // SourceText and HasSourceText are not assigned in this method, but they are
                // notified together with the info-text properties, so bindings on them are re-read
                // every time this runs.
                OnPropertyChanged("SourceText");
                OnPropertyChanged("HasSourceText");
                OnPropertyChanged("HasReadMoreLink");
            });
        }

        #region Orientation Overrides and Extensions
        /// <summary>
        /// In landscape, the iOS safe-area insets are applied so content stays clear of the notch
        /// and home-indicator regions. Only the left and bottom insets are read.
        /// </summary>
        public override void OnLandscape()
        {
            // Reads the current safe-area insets through the iOS platform-specific page
            // configuration. The result is used immediately, so any later change in insets needs
            // another call to take effect.
            var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            // The two-argument Thickness sets horizontal and vertical padding. The left inset is
            // used on both sides, with no top or bottom padding.
            aboutStack.Padding = new Thickness(insets.Left, 0);
            // The item stack gets the left inset on both left and right, no top padding, and the
            // bottom inset at the bottom. For example, insets of Left 44 and Bottom 21 give
            // padding (44, 0, 44, 21).
            itemStack.Padding = new Thickness(insets.Left, 0, insets.Left, insets.Bottom);
        }
        /// <summary>
        /// Returning to portrait clears every padding set by the landscape and large-screen
        /// overrides, so the layout always starts from zero in this orientation.
        /// </summary>
        public override void OnPortrait()
        {
            // Assigning 0 converts implicitly to a Thickness of zero on all four sides.
            aboutStack.Padding = 0;
            itemStack.Padding = 0;
        }
        /// <summary>
        /// Large-screen landscape padding applies only when the device idiom is tablet or desktop.
        /// On any other idiom this method changes nothing and leaves whatever padding was set
        /// before.
        /// </summary>
        public override void OnLandscapeLargeScreen()
        {
            // The idiom check runs on every call, so whichever code invokes this override does not
            // have to check the idiom itself.
            if(Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Both sides of the about stack get the app-wide tablet margin, with no vertical
                // padding.
                aboutStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
                // The item stack's bottom padding is a quarter of the side margin. For example, a
                // margin of 40 gives padding (40, 0, 40, 10).
                itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }
        /// <summary>
        /// Gives portrait large screens the same padding as landscape large screens, under the same
        /// tablet-or-desktop idiom check.
        /// </summary>
        public override void OnPortraitLargeScreen()
        {
            // On phones this leaves padding untouched, so any value set by an earlier orientation
            // handler stays in place.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Same values as the landscape large-screen override. The two stacks are assigned
                // in the opposite order there, which has no effect because the assignments are
                // independent.
                itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
                aboutStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }
        #endregion
    }
}
