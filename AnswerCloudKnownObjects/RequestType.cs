/*
 * AnswerCloudService handles classifier_httpsetup and TrainClassifier and rejects the other two.
 */
namespace AnswerCloudKnownObjects.enums
{
    public enum RequestType
    {
        ReloadIndexBladeCatogoryMap,
        UpdateClassifier,
        classifier_httpsetup,
        TrainClassifier
    }
}
