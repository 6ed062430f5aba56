// A stand-in for the native dfx library, not that library.
//
// It holds every dfx_* function that src/ calls, so that Dfx.Sdk builds, runs and is tested
// without the real libdfx. Its results are plain computations on what the caller hands in: its
// own regions inside each detected face, channel means over them, constraints and quality
// figures from the pixels. A real libdfx takes its place in real use.
//
// Measurement results are decoded from the stand-in's own plain text format, one item a line:
//   error CODE                     the result is not valid, and ErrorCode is CODE (else "OK")
//   property NAME VALUE            a property of the result
//   data KEY v1 v2 ...             the doubles of the measurement data KEY
//   data-property KEY NAME VALUE   a property of the measurement data KEY
// Blank lines are skipped; any other line is an error that names it.

#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <map>
#include <memory>
#include <set>
#include <sstream>
#include <string>
#include <utility>
#include <vector>

#define DFX_API extern "C" __attribute__((visibility("default")))

// The wrapper's bool: a 4-byte int in returns, parameters and callbacks.
typedef int dfx_bool;

typedef void (*dfx_string_callback)(void*, const char*);
typedef void (*dfx_string_string_callback)(void*, const char*, const char*);
typedef void (*dfx_constraint_callback)(void*, const char*, int);
typedef void (*dfx_point_callback)(void*, float, float);
typedef void (*dfx_matrix_callback)(void*, uint16_t, uint16_t, uint8_t, int32_t, const void*, uint8_t);
typedef void (*dfx_vector_double_callback)(void*, uint32_t, const double*);
typedef void (*dfx_payload_callback)(void*, dfx_bool, uint32_t, uint32_t, uint32_t, uint32_t, uint32_t, uint32_t,
                                     uint32_t, float, uint32_t, const void*, uint32_t, const void*);

enum State { WAITING = 0, COLLECTING = 1, CHUNKREADY = 2, COMPLETED = 3 };
enum ConstraintResult { GOOD = 0, WARN = 1, ERROR = 2 };

// #region Data

struct dfx_error
{
    std::string message;
};

// The layout of VideoFrameStruct in src/Dfx.SdkManaged.cs.
struct VideoFrame
{
    uint16_t rows;
    uint16_t cols;
    uint8_t pixel_type;
    int32_t stride;
    const uint8_t* data;
    uint8_t order;
    uint64_t timestamp_ns;
    uint32_t number;
    double timestamp_millisec;
};

struct Rect
{
    int x, y, w, h;
};

struct PosePoint
{
    std::string name;
    bool valid;
};

struct Face
{
    std::string id;
    Rect rect = {0, 0, 0, 0};
    bool pose_valid = false, detected = false;
    std::vector<PosePoint> points;
    std::map<std::string, double> attributes;
};

struct Region
{
    std::string name;
    Rect rect;
};

struct Frame
{
    int rows, cols, channels, stride;
    uint8_t order;
    uint32_t number;
    double millisec;
    std::vector<uint8_t> pixels;
    std::vector<Face> faces;
    std::vector<std::string> markers;
    std::map<std::string, double> device;
    std::map<std::string, std::vector<Region>> regions;
};

struct Factory
{
    std::string mode = "discrete", last_error;
    std::map<std::string, std::string> properties;
    bool study = false;
};

struct Sample
{
    uint32_t number;
    double millisec;
    std::vector<float> values;
};

struct ChunkData
{
    uint32_t start_frame, end_frame, chunk_number, number_chunks, first_start_s, start_s, end_s;
    float duration_s;
    std::vector<float> payload;
    std::string metadata;
};

struct Collector
{
    std::string mode, last_error;
    float target_fps = 30, chunk_seconds = 5;
    uint64_t number_chunks = 1;
    std::map<std::string, std::string> properties, constraints_config;
    std::set<std::string> enabled;
    std::map<std::string, std::map<std::string, std::string>> users;

    int state = WAITING;
    uint32_t chunk = 0;
    bool last = false;
    double first_millisec = -1;
    std::string regions;
    const char* channels = "";
    std::vector<Sample> samples;
    std::unique_ptr<ChunkData> ready;

    bool Refuse(bool accepted, const std::string& reason)
    {
        if (!accepted)
        {
            last_error = reason;
        }
        return accepted;
    }

    int FramesPerChunk() const
    {
        return std::max(1, (int)std::lround(target_fps * chunk_seconds));
    }

    void MakeChunk();
};

struct MeasurementData
{
    std::vector<double> values;
    std::map<std::string, std::string> properties;
};

struct MeasurementResult
{
    std::string error_code = "OK";
    bool valid = true;
    std::map<std::string, std::string> properties;
    std::vector<std::pair<std::string, MeasurementData>> data;
};

// #endregion

// #region Stand-in's own names

static const char* kVersion = "0.1.0-stand-in";
static const char* kSdkId = "dfx-stand-in";
static const char* kValidProperties[] = {"log_level", "worker_threads", "data_dir"};
static const char* kFaceAttributes[] = {"head_yaw", "head_pitch", "head_roll"};
static const char* kDeviceAttributes[] = {"iso", "exposure_ms", "focal_length_mm"};
static const char* kPosePoints[] = {"left_eye", "right_eye", "nose_tip"};
static const char* kChannelOrders[] = {"", "BGR", "RGB", "BGRA", "RGBA", "INFRARED", "INFRARED888",
                                       "BGR_INFRARED", "RGB_INFRARED", "GRAY"};
static const char* kUserAttributes[] = {"", "SEX_ASSIGNED_AT_BIRTH", "AGE_YEARS", "HEIGHT_CM", "WEIGHT_KG",
                                        "SMOKER", "HYPERTENSIVE", "BLOOD_PRESSURE_MEDICATION", "DIABETES"};
static const char* kUserValues[] = {"", "SEX_NOT_PROVIDED", "SEX_ASSIGNED_MALE_AT_BIRTH",
                                    "SEX_ASSIGNED_FEMALE_AT_BIRTH", "DIABETES_NONE", "DIABETES_TYPE1",
                                    "DIABETES_TYPE2"};

struct Constraint
{
    const char* id;
    const char* message;
};

static const Constraint kConstraints[] = {
    {"face_detected", "No face is detected in the frame."},
    {"face_centered", "The face is too far from the centre of the frame."},
    {"face_lighting", "The face is too dark or too bright."},
    {"pose_points", "A required pose point is missing or not valid."},
};

// Each region is a part of the face rect: left, top, width and height as fractions of it.
struct RegionShape
{
    const char* name;
    float x, y, w, h;
};

static const RegionShape kRegions[] = {
    {"forehead", 0.3f, 0.08f, 0.4f, 0.17f},
    {"left_cheek", 0.15f, 0.5f, 0.25f, 0.2f},
    {"right_cheek", 0.6f, 0.5f, 0.25f, 0.2f},
};

// #endregion

// #region Helpers

// Hands each key of a map or a list of pairs to the callback.
template <typename Pairs>
static void Keys(const Pairs& pairs, dfx_string_callback handler, void* client_data)
{
    for (auto& pair : pairs)
    {
        handler(client_data, pair.first.c_str());
    }
}

static void Fail(dfx_error** out_error, const std::string& message)
{
    if (out_error)
    {
        *out_error = new dfx_error{message};
    }
}

// Clears the error out and fails on a NULL handle.
static bool Handle(const void* handle, dfx_error** out_error)
{
    if (out_error)
    {
        *out_error = nullptr;
    }
    if (!handle)
    {
        Fail(out_error, "The handle is NULL.");
    }
    return handle != nullptr;
}

static std::string Text(const char* text)
{
    return text ? text : "";
}

template <typename T, size_t N>
static bool Contains(const T (&list)[N], const std::string& item)
{
    return std::find(list, list + N, item) != list + N;
}

template <typename V>
static V* Find(std::vector<std::pair<std::string, V>>& list, const std::string& key)
{
    for (auto& item : list)
    {
        if (item.first == key)
        {
            return &item.second;
        }
    }
    return nullptr;
}

template <typename V>
static V& FindOrAdd(std::vector<std::pair<std::string, V>>& list, const std::string& key)
{
    if (V* found = Find(list, key))
    {
        return *found;
    }
    list.emplace_back(key, V());
    return list.back().second;
}

// Hands a stored value to the callback, or fails where the key is unknown.
template <typename Map>
static void GetValue(Map& map, const char* key, dfx_string_callback handler, void* client_data,
                     dfx_error** out_error)
{
    auto found = map.find(Text(key));
    if (found == map.end())
    {
        Fail(out_error, "Unknown key '" + Text(key) + "'.");
        return;
    }
    handler(client_data, found->second.c_str());
}

static Rect Clip(const Frame& frame, Rect r)
{
    int x0 = std::max(0, r.x), y0 = std::max(0, r.y);
    int x1 = std::min(frame.cols, r.x + r.w), y1 = std::min(frame.rows, r.y + r.h);
    return {x0, y0, std::max(0, x1 - x0), std::max(0, y1 - y0)};
}

static const uint8_t* Pixel(const Frame& frame, int x, int y)
{
    return &frame.pixels[(size_t)y * frame.stride + (size_t)x * frame.channels];
}

// The gray level of a pixel: the mean of its first three channels at most.
static double Gray(const Frame& frame, int x, int y)
{
    const uint8_t* p = Pixel(frame, x, y);
    int n = std::min(frame.channels, 3);
    double sum = 0;
    for (int c = 0; c < n; c++)
    {
        sum += p[c];
    }
    return sum / n;
}

static const Face* FirstDetected(const Frame& frame)
{
    for (const Face& face : frame.faces)
    {
        if (face.detected)
        {
            return &face;
        }
    }
    return nullptr;
}

struct Stats
{
    long pixels = 0;
    double mean = 0, contrast = 0, sharpness = 0, range = 0, clipped = 0;
};

// Gray level statistics over the first detected face's rect; no pixels where there is none.
static Stats Measure(const Frame& frame)
{
    Stats s;
    const Face* face = FirstDetected(frame);
    if (!face)
    {
        return s;
    }
    Rect r = Clip(frame, face->rect);
    double sum = 0, squares = 0, low = 255, high = 0, gradient = 0;
    long clipped = 0;
    for (int y = r.y; y < r.y + r.h; y++)
    {
        for (int x = r.x; x < r.x + r.w; x++)
        {
            double g = Gray(frame, x, y);
            sum += g;
            squares += g * g;
            low = std::min(low, g);
            high = std::max(high, g);
            clipped += g <= 5 || g >= 250;
            if (x > r.x)
            {
                gradient += std::fabs(g - Gray(frame, x - 1, y));
            }
        }
    }
    s.pixels = (long)r.w * r.h;
    if (s.pixels)
    {
        s.mean = sum / s.pixels;
        s.contrast = std::sqrt(std::max(0.0, squares / s.pixels - s.mean * s.mean));
        s.sharpness = r.w > 1 ? gradient / ((long)(r.w - 1) * r.h) : 0;
        s.range = high - low;
        s.clipped = (double)clipped / s.pixels;
    }
    return s;
}

static int Evaluate(const std::string& id, const Frame& frame)
{
    const Face* face = FirstDetected(frame);
    if (id == "face_detected")
    {
        return face ? GOOD : ERROR;
    }
    if (!face)
    {
        return GOOD;
    }
    if (id == "face_centered")
    {
        double dx = face->rect.x + face->rect.w / 2.0 - frame.cols / 2.0;
        double dy = face->rect.y + face->rect.h / 2.0 - frame.rows / 2.0;
        return std::fabs(dx) > frame.cols / 4.0 || std::fabs(dy) > frame.rows / 4.0 ? WARN : GOOD;
    }
    if (id == "face_lighting")
    {
        Stats s = Measure(frame);
        return s.pixels && (s.mean < 40 || s.mean > 220) ? WARN : GOOD;
    }
    for (const char* name : kPosePoints)
    {
        auto point = std::find_if(face->points.begin(), face->points.end(),
                                  [&](const PosePoint& p) { return p.name == name; });
        if (point == face->points.end() || !point->valid)
        {
            return WARN;
        }
    }
    return GOOD;
}

struct Flaw
{
    bool found;
    const char* text;
};

// A rating of 5 less the penalty of each flaw found, with a feedback text naming them.
static dfx_bool Rate(const Frame* frame, bool optical, int feedback_max_size, char* feedback, int* rating)
{
    std::string text = "rating not calculated: no detected face";
    *rating = 0;
    Stats s;
    if (frame && (s = Measure(*frame)).pixels)
    {
        std::vector<Flaw> found = optical ? std::vector<Flaw>{{s.range < 64, "narrow dynamic range"},
                                                              {s.clipped > 0.05, "clipped pixels"}}
                                          : std::vector<Flaw>{{s.mean < 60, "too dark"}, {s.mean > 200, "too bright"},
                                                              {s.contrast < 10, "low contrast"},
                                                              {s.sharpness < 2, "blurry"}};
        *rating = 5;
        std::string flaws;
        for (const Flaw& flaw : found)
        {
            if (flaw.found)
            {
                *rating -= optical ? 2 : 1;
                flaws += (flaws.empty() ? "" : ", ") + std::string(flaw.text);
            }
        }
        text = "rating " + std::to_string(*rating) + ": " + (flaws.empty() ? "good" : flaws);
    }
    if (feedback && feedback_max_size > 0)
    {
        snprintf(feedback, feedback_max_size, "%s", text.c_str());
    }
    return *rating > 0;
}

// Quality metrics: mean level, contrast and sharpness; optical: mean level, range and clipped part.
static dfx_bool Metrics(const Frame* frame, bool optical, int array_size, float* array, int* number_metrics)
{
    *number_metrics = 0;
    Stats s;
    if (!frame || !(s = Measure(*frame)).pixels)
    {
        return 0;
    }
    float metrics[] = {(float)s.mean, (float)(optical ? s.range : s.contrast),
                       (float)(optical ? s.clipped : s.sharpness)};
    *number_metrics = std::min(3, std::max(0, array_size));
    std::copy(metrics, metrics + *number_metrics, array);
    return 1;
}

static bool IsConstraint(const char* id)
{
    return std::any_of(std::begin(kConstraints), std::end(kConstraints),
                       [&](const Constraint& c) { return Text(id) == c.id; });
}

// Fails on an empty face identifier.
static bool Identified(const char* face_id, dfx_error** out_error)
{
    if (Text(face_id).empty())
    {
        Fail(out_error, "The face identifier is empty.");
        return false;
    }
    return true;
}

static std::vector<Region>* FaceRegions(Frame* frame, const char* face_id, dfx_error** out_error)
{
    static std::vector<Region> none;
    if (!Handle(frame, out_error))
    {
        return nullptr;
    }
    for (const Face& face : frame->faces)
    {
        if (face.id == Text(face_id))
        {
            auto found = frame->regions.find(face.id);
            return found == frame->regions.end() ? &none : &found->second;
        }
    }
    Fail(out_error, "Unknown face id '" + Text(face_id) + "'.");
    return nullptr;
}

static const Region* FindRegion(Frame* frame, const char* face_id, const char* name, dfx_error** out_error)
{
    std::vector<Region>* regions = FaceRegions(frame, face_id, out_error);
    if (!regions)
    {
        return nullptr;
    }
    for (const Region& region : *regions)
    {
        if (region.name == Text(name))
        {
            return &region;
        }
    }
    Fail(out_error, "Unknown region '" + Text(name) + "'.");
    return nullptr;
}

void Collector::MakeChunk()
{
    auto data = std::make_unique<ChunkData>();
    const Sample &first = samples.front(), &end = samples.back();
    if (first_millisec < 0)
    {
        first_millisec = first.millisec;
    }
    data->start_frame = first.number;
    data->end_frame = end.number;
    data->chunk_number = chunk;
    data->number_chunks = last ? chunk + 1 : (uint32_t)number_chunks;
    data->first_start_s = (uint32_t)(first_millisec / 1000);
    data->start_s = (uint32_t)(first.millisec / 1000);
    data->end_s = (uint32_t)(end.millisec / 1000);
    data->duration_s = (float)((end.millisec - first.millisec) / 1000);
    for (const Sample& sample : samples)
    {
        data->payload.insert(data->payload.end(), sample.values.begin(), sample.values.end());
    }
    data->metadata = "regions" + regions + "\nchannels " + channels + "\nframes " + std::to_string(samples.size()) + "\n";
    for (auto& user : users)
    {
        for (auto& attribute : user.second)
        {
            data->metadata += "user " + user.first + " " + attribute.first + " " + attribute.second + "\n";
        }
    }
    samples.clear();
    ready = std::move(data);
    state = CHUNKREADY;
}

// #endregion

// #region Errors and version

DFX_API const char* dfx_sdk_get_version()
{
    return kVersion;
}

DFX_API const char* dfx_error_message(dfx_error* error)
{
    return error ? error->message.c_str() : "";
}

DFX_API dfx_bool dfx_error_destroy(dfx_error* error)
{
    delete error;
    return error != nullptr;
}

// #endregion

// #region Factory

DFX_API Factory* dfx_factory_create()
{
    return new Factory();
}

DFX_API dfx_bool dfx_factory_destroy(Factory* factory)
{
    delete factory;
    return factory != nullptr;
}

DFX_API const char* dfx_factory_get_version(Factory* factory, dfx_error** out_error)
{
    return Handle(factory, out_error) ? kVersion : nullptr;
}

DFX_API const char* dfx_factory_get_sdk_id(Factory* factory, dfx_error** out_error)
{
    return Handle(factory, out_error) ? kSdkId : nullptr;
}

DFX_API const char* dfx_factory_get_mode(Factory* factory, dfx_error** out_error)
{
    return Handle(factory, out_error) ? factory->mode.c_str() : nullptr;
}

DFX_API dfx_bool dfx_factory_set_mode(Factory* factory, const char* mode, dfx_error** out_error)
{
    if (!Handle(factory, out_error))
    {
        return 0;
    }
    if (Text(mode) != "discrete" && Text(mode) != "streaming")
    {
        factory->last_error = "Unknown mode '" + Text(mode) + "': use discrete or streaming.";
        return 0;
    }
    factory->mode = mode;
    return 1;
}

DFX_API void dfx_factory_get_last_error_message(Factory* factory, dfx_string_callback handler, void* client_data,
                                                dfx_error** out_error)
{
    if (Handle(factory, out_error))
    {
        handler(client_data, factory->last_error.c_str());
    }
}

DFX_API void dfx_factory_set_property(Factory* factory, const char* key, const char* value, dfx_error** out_error)
{
    if (!Handle(factory, out_error))
    {
        return;
    }
    if (!Contains(kValidProperties, Text(key)))
    {
        Fail(out_error, "'" + Text(key) + "' is not a valid property.");
        return;
    }
    factory->properties[key] = Text(value);
}

DFX_API void dfx_factory_get_property(Factory* factory, const char* key, dfx_string_callback handler,
                                      void* client_data, dfx_error** out_error)
{
    if (Handle(factory, out_error))
    {
        GetValue(factory->properties, key, handler, client_data, out_error);
    }
}

DFX_API void dfx_factory_remove_property(Factory* factory, const char* key, dfx_error** out_error)
{
    if (Handle(factory, out_error))
    {
        factory->properties.erase(Text(key));
    }
}

DFX_API void dfx_factory_get_valid_properties(Factory* factory, dfx_string_callback handler, void* client_data,
                                              dfx_error** out_error)
{
    if (Handle(factory, out_error))
    {
        for (const char* name : kValidProperties)
        {
            handler(client_data, name);
        }
    }
}

DFX_API dfx_bool dfx_factory_initialize_study(Factory* factory, uint32_t buflen, const uint8_t* studybuf,
                                              dfx_error** out_error)
{
    if (!Handle(factory, out_error))
    {
        return 0;
    }
    factory->study = buflen > 0 && studybuf;
    if (!factory->study)
    {
        factory->last_error = "The study is empty.";
    }
    return factory->study;
}

DFX_API Collector* dfx_collector_create(Factory* factory)
{
    if (!factory || !factory->study)
    {
        return nullptr;
    }
    Collector* collector = new Collector();
    collector->mode = factory->mode;
    for (const Constraint& constraint : kConstraints)
    {
        collector->enabled.insert(constraint.id);
    }
    return collector;
}

// #endregion

// #region Collector settings

DFX_API dfx_bool dfx_collector_destroy(Collector* collector)
{
    delete collector;
    return collector != nullptr;
}

DFX_API void dfx_collector_get_mode(Collector* collector, dfx_string_callback handler, void* client_data,
                                    dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        handler(client_data, collector->mode.c_str());
    }
}

DFX_API dfx_bool dfx_collector_set_target_fps(Collector* collector, float target_fps, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !collector->Refuse(target_fps > 0, "The target fps must be above 0."))
    {
        return 0;
    }
    collector->target_fps = target_fps;
    return 1;
}

DFX_API dfx_bool dfx_collector_set_chunk_duration_seconds(Collector* collector, float seconds, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !collector->Refuse(seconds > 0, "The chunk duration must be above 0."))
    {
        return 0;
    }
    collector->chunk_seconds = seconds;
    return 1;
}

DFX_API float dfx_collector_get_chunk_duration_seconds(Collector* collector, dfx_error** out_error)
{
    return Handle(collector, out_error) ? collector->chunk_seconds : 0;
}

DFX_API dfx_bool dfx_collector_set_number_chunks(Collector* collector, uint64_t number_chunks, dfx_error** out_error)
{
    if (!Handle(collector, out_error) ||
        !collector->Refuse(number_chunks > 0, "The number of chunks must be above 0."))
    {
        return 0;
    }
    collector->number_chunks = number_chunks;
    return 1;
}

DFX_API uint64_t dfx_collector_get_number_chunks(Collector* collector, dfx_error** out_error)
{
    return Handle(collector, out_error) ? collector->number_chunks : 0;
}

DFX_API dfx_bool dfx_collector_set_property(Collector* collector, const char* key, const char* value,
                                            dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return 0;
    }
    collector->properties[Text(key)] = Text(value);
    return 1;
}

DFX_API void dfx_collector_get_property(Collector* collector, const char* key, dfx_string_callback handler,
                                        void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        GetValue(collector->properties, key, handler, client_data, out_error);
    }
}

DFX_API void dfx_collector_remove_property(Collector* collector, const char* key, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        collector->properties.erase(Text(key));
    }
}

DFX_API void dfx_collector_get_properties(Collector* collector, dfx_string_string_callback handler,
                                          void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        for (auto& property : collector->properties)
        {
            handler(client_data, property.first.c_str(), property.second.c_str());
        }
    }
}

DFX_API void dfx_collector_get_last_error_message(Collector* collector, dfx_string_callback handler,
                                                  void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        handler(client_data, collector->last_error.c_str());
    }
}

// #endregion

// #region Faces

DFX_API Face* dfx_face_create(const char* identifier, dfx_error** out_error)
{
    if (out_error)
    {
        *out_error = nullptr;
    }
    if (!Identified(identifier, out_error))
    {
        return nullptr;
    }
    Face* face = new Face();
    face->id = identifier;
    return face;
}

DFX_API dfx_bool dfx_face_destroy(Face* face)
{
    delete face;
    return face != nullptr;
}

DFX_API void dfx_face_set_identifier(Face* face, const char* identifier, dfx_error** out_error)
{
    if (Handle(face, out_error) && Identified(identifier, out_error))
    {
        face->id = identifier;
    }
}

DFX_API const char* dfx_face_get_identifier(Face* face, dfx_error** out_error)
{
    return Handle(face, out_error) ? face->id.c_str() : nullptr;
}

DFX_API void dfx_face_set_face_rect(Face* face, uint16_t x, uint16_t y, uint16_t width, uint16_t height,
                                    dfx_error** out_error)
{
    if (Handle(face, out_error))
    {
        face->rect = {x, y, width, height};
    }
}

DFX_API void dfx_face_set_pose_valid(Face* face, dfx_bool pose_valid, dfx_error** out_error)
{
    if (Handle(face, out_error))
    {
        face->pose_valid = pose_valid;
    }
}

DFX_API void dfx_face_set_detected(Face* face, dfx_bool detected, dfx_error** out_error)
{
    if (Handle(face, out_error))
    {
        face->detected = detected;
    }
}

DFX_API void dfx_face_add_pose_point(Face* face, const char* point_name, float x, float y, float z, dfx_bool valid,
                                     dfx_bool estimated, float quality, dfx_error** out_error)
{
    if (Handle(face, out_error))
    {
        face->points.push_back({Text(point_name), valid != 0});
    }
}

DFX_API void dfx_face_add_attribute(Face* face, const char* attribute_name, double attribute, dfx_error** out_error)
{
    if (Handle(face, out_error))
    {
        face->attributes[Text(attribute_name)] = attribute;
    }
}

// #endregion

// #region Frames

DFX_API Frame* dfx_frame_create(Collector* collector, const VideoFrame* video_frame, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !Handle(video_frame, out_error))
    {
        return nullptr;
    }
    const VideoFrame& v = *video_frame;
    int channels = v.pixel_type / 8 + 1;
    if (v.pixel_type % 8 || v.pixel_type > 24 || !v.data || !v.rows || !v.cols || v.stride < v.cols * channels)
    {
        Fail(out_error, "The frame's data, size or stride does not fit its pixel type.");
        return nullptr;
    }
    if (v.order < 1 || v.order > 9)
    {
        Fail(out_error, "Unknown channel order " + std::to_string(v.order) + ".");
        return nullptr;
    }
    Frame* frame = new Frame();
    frame->rows = v.rows;
    frame->cols = v.cols;
    frame->channels = channels;
    frame->stride = v.stride;
    frame->order = v.order;
    frame->number = v.number;
    frame->millisec = v.timestamp_millisec;
    frame->pixels.assign(v.data, v.data + (size_t)(v.rows - 1) * v.stride + (size_t)v.cols * channels);
    return frame;
}

DFX_API dfx_bool dfx_frame_destroy(Frame* frame)
{
    delete frame;
    return frame != nullptr;
}

DFX_API dfx_bool dfx_frame_add_face(Frame* frame, Face* face, dfx_error** out_error)
{
    if (!Handle(frame, out_error) || !Handle(face, out_error))
    {
        return 0;
    }
    frame->faces.push_back(*face);
    return 1;
}

DFX_API void dfx_frame_get_face_identifiers(Frame* frame, dfx_string_callback handler, void* client_data,
                                            dfx_error** out_error)
{
    if (Handle(frame, out_error))
    {
        for (const Face& face : frame->faces)
        {
            handler(client_data, face.id.c_str());
        }
    }
}

DFX_API dfx_bool dfx_frame_add_marker(Frame* frame, const char* label, dfx_error** out_error)
{
    if (!Handle(frame, out_error))
    {
        return 0;
    }
    frame->markers.push_back(Text(label));
    return 1;
}

DFX_API void dfx_frame_get_markers(Frame* frame, dfx_string_callback handler, void* client_data,
                                   dfx_error** out_error)
{
    if (Handle(frame, out_error))
    {
        for (const std::string& marker : frame->markers)
        {
            handler(client_data, marker.c_str());
        }
    }
}

DFX_API void dfx_frame_get_desired_face_attributes(Frame* frame, dfx_string_callback handler, void* client_data,
                                                   dfx_error** out_error)
{
    if (!Handle(frame, out_error))
    {
        return;
    }
    for (const char* name : kFaceAttributes)
    {
        if (std::none_of(frame->faces.begin(), frame->faces.end(),
                         [&](const Face& face) { return face.attributes.count(name); }))
        {
            handler(client_data, name);
        }
    }
}

DFX_API void dfx_frame_get_desired_device_attributes(Frame* frame, dfx_string_callback handler, void* client_data,
                                                     dfx_error** out_error)
{
    if (!Handle(frame, out_error))
    {
        return;
    }
    for (const char* name : kDeviceAttributes)
    {
        if (!frame->device.count(name))
        {
            handler(client_data, name);
        }
    }
}

DFX_API double dfx_frame_get_device_attribute(Frame* frame, const char* key, dfx_error** out_error)
{
    if (!Handle(frame, out_error))
    {
        return 0;
    }
    auto found = frame->device.find(Text(key));
    if (found == frame->device.end())
    {
        Fail(out_error, "Unknown device attribute '" + Text(key) + "'.");
        return 0;
    }
    return found->second;
}

DFX_API void dfx_frame_set_device_attribute(Frame* frame, const char* key, double value, dfx_error** out_error)
{
    if (Handle(frame, out_error))
    {
        frame->device[Text(key)] = value;
    }
}

// #endregion

// #region Constraints

DFX_API dfx_bool dfx_collector_enable_constraint(Collector* collector, const char* id, dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return 0;
    }
    bool known = IsConstraint(id);
    if (known)
    {
        collector->enabled.insert(id);
    }
    return collector->Refuse(known, "Unknown constraint '" + Text(id) + "'.");
}

DFX_API dfx_bool dfx_collector_disable_constraint(Collector* collector, const char* id, dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return 0;
    }
    bool known = IsConstraint(id);
    collector->enabled.erase(Text(id));
    return collector->Refuse(known, "Unknown constraint '" + Text(id) + "'.");
}

DFX_API void dfx_collector_get_enabled_constraints(Collector* collector, dfx_string_callback handler,
                                                   void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        for (const Constraint& constraint : kConstraints)
        {
            if (collector->enabled.count(constraint.id))
            {
                handler(client_data, constraint.id);
            }
        }
    }
}

DFX_API void dfx_collector_get_available_constraints(Collector* collector, dfx_string_callback handler,
                                                     void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        for (const Constraint& constraint : kConstraints)
        {
            handler(client_data, constraint.id);
        }
    }
}

DFX_API int dfx_collector_check_constraints(Collector* collector, Frame* frame, dfx_constraint_callback handler,
                                            void* client_data, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !Handle(frame, out_error))
    {
        return ERROR;
    }
    int worst = GOOD;
    for (const Constraint& constraint : kConstraints)
    {
        if (collector->enabled.count(constraint.id))
        {
            int result = Evaluate(constraint.id, *frame);
            handler(client_data, constraint.id, result);
            worst = std::max(worst, result);
        }
    }
    return worst;
}

DFX_API void dfx_collector_get_constraint_error_message(Collector* collector, const char* id,
                                                        dfx_string_callback handler, void* client_data,
                                                        dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return;
    }
    for (const Constraint& constraint : kConstraints)
    {
        if (Text(id) == constraint.id)
        {
            handler(client_data, constraint.message);
            return;
        }
    }
    Fail(out_error, "Unknown constraint '" + Text(id) + "'.");
}

DFX_API dfx_bool dfx_collector_set_constraints_config(Collector* collector, const char* key, const char* value,
                                                      dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return 0;
    }
    collector->constraints_config[Text(key)] = Text(value);
    return 1;
}

DFX_API void dfx_collector_get_constraints_config(Collector* collector, const char* key, dfx_string_callback handler,
                                                  void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        GetValue(collector->constraints_config, key, handler, client_data, out_error);
    }
}

DFX_API void dfx_collector_get_required_pose_point_ids(Collector* collector, dfx_string_callback handler,
                                                       void* client_data, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        for (const char* name : kPosePoints)
        {
            handler(client_data, name);
        }
    }
}

// #endregion

// #region Collection and chunks

DFX_API int dfx_collector_start_collection(Collector* collector, dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return WAITING;
    }
    if (collector->state != WAITING)
    {
        Fail(out_error, "The collection can start only while the collector is waiting.");
        return collector->state;
    }
    collector->state = COLLECTING;
    return COLLECTING;
}

DFX_API int dfx_collector_get_state(Collector* collector, dfx_error** out_error)
{
    return Handle(collector, out_error) ? collector->state : WAITING;
}

DFX_API int dfx_collector_define_regions(Collector* collector, Frame* frame, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !Handle(frame, out_error))
    {
        return WAITING;
    }
    if (!FirstDetected(*frame))
    {
        Fail(out_error, "The frame has no detected face to place regions in.");
        return collector->state;
    }
    frame->regions.clear();
    for (const Face& face : frame->faces)
    {
        if (!face.detected)
        {
            continue;
        }
        std::vector<Region>& regions = frame->regions[face.id];
        for (const RegionShape& shape : kRegions)
        {
            Rect r = {face.rect.x + (int)(shape.x * face.rect.w), face.rect.y + (int)(shape.y * face.rect.h),
                      std::max(1, (int)(shape.w * face.rect.w)), std::max(1, (int)(shape.h * face.rect.h))};
            regions.push_back({shape.name, Clip(*frame, r)});
        }
    }
    return collector->state;
}

DFX_API int dfx_collector_extract_channels(Collector* collector, Frame* frame, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !Handle(frame, out_error))
    {
        return WAITING;
    }
    if (collector->state != COLLECTING)
    {
        Fail(out_error, "Channels are extracted only while the collector is collecting.");
        return collector->state;
    }
    if (frame->regions.empty())
    {
        Fail(out_error, "The frame has no regions: define them first.");
        return collector->state;
    }
    Sample sample = {frame->number, frame->millisec, {}};
    std::string names;
    for (const Face& face : frame->faces)
    {
        auto found = frame->regions.find(face.id);
        if (found == frame->regions.end())
        {
            continue;
        }
        for (const Region& region : found->second)
        {
            names += " " + face.id + ":" + region.name;
            std::vector<double> sums(frame->channels, 0);
            for (int y = region.rect.y; y < region.rect.y + region.rect.h; y++)
            {
                for (int x = region.rect.x; x < region.rect.x + region.rect.w; x++)
                {
                    for (int c = 0; c < frame->channels; c++)
                    {
                        sums[c] += Pixel(*frame, x, y)[c];
                    }
                }
            }
            for (double sum : sums)
            {
                sample.values.push_back((float)(sum / std::max(1, region.rect.w * region.rect.h)));
            }
        }
    }
    if (collector->samples.empty())
    {
        collector->regions = names;
        collector->channels = kChannelOrders[frame->order];
    }
    collector->samples.push_back(sample);
    if ((int)collector->samples.size() >= collector->FramesPerChunk())
    {
        collector->MakeChunk();
    }
    return collector->state;
}

DFX_API dfx_bool dfx_collector_is_chunk_ready(Collector* collector, dfx_error** out_error)
{
    return Handle(collector, out_error) && collector->state == CHUNKREADY;
}

DFX_API int dfx_collector_number_frames_needed(Collector* collector, dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return 0;
    }
    switch (collector->state)
    {
    case WAITING:
        return collector->FramesPerChunk();
    case COLLECTING:
        return collector->FramesPerChunk() - (int)collector->samples.size();
    default:
        return 0;
    }
}

DFX_API ChunkData* dfx_collector_get_chunk_data(Collector* collector, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !collector->ready)
    {
        return nullptr;
    }
    collector->chunk++;
    collector->state = collector->last || collector->chunk >= collector->number_chunks ? COMPLETED : COLLECTING;
    return collector->ready.release();
}

DFX_API void dfx_collector_force_complete(Collector* collector, dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return;
    }
    if (collector->state == CHUNKREADY)
    {
        collector->last = true;
        collector->ready->number_chunks = collector->chunk + 1;
    }
    else if (collector->state == COLLECTING)
    {
        collector->last = true;
        if (collector->samples.empty())
        {
            collector->state = COMPLETED;
        }
        else
        {
            collector->MakeChunk();
        }
    }
    else
    {
        Fail(out_error, "Only a collection in progress can be completed.");
    }
}

DFX_API void dfx_collector_cancel_collection(Collector* collector, dfx_error** out_error)
{
    if (Handle(collector, out_error))
    {
        collector->samples.clear();
        collector->ready.reset();
        collector->last = false;
        collector->state = WAITING;
    }
}

DFX_API void dfx_collector_stop_collection(Collector* collector, dfx_error** out_error)
{
    dfx_collector_cancel_collection(collector, out_error);
}

DFX_API void dfx_collector_reset_collection(Collector* collector, dfx_error** out_error)
{
    dfx_collector_cancel_collection(collector, out_error);
    if (collector)
    {
        collector->chunk = 0;
        collector->first_millisec = -1;
    }
}

DFX_API dfx_bool dfx_collector_prepare_measurement(Collector* collector, uint32_t buflen, const uint8_t* responsebuf,
                                                   dfx_error** out_error)
{
    return Handle(collector, out_error) &&
           collector->Refuse(buflen > 0 && responsebuf, "The measurement response is empty.");
}

DFX_API dfx_bool dfx_chunk_data_destroy(ChunkData* chunk_data)
{
    delete chunk_data;
    return chunk_data != nullptr;
}

DFX_API void dfx_chunk_data_get_chunk_payload(ChunkData* d, dfx_payload_callback handler, void* client_data,
                                              dfx_error** out_error)
{
    static const float none = 0;
    if (Handle(d, out_error))
    {
        handler(client_data, 1, d->start_frame, d->end_frame, d->chunk_number, d->number_chunks, d->first_start_s,
                d->start_s, d->end_s, d->duration_s, (uint32_t)(d->payload.size() * sizeof(float)),
                d->payload.empty() ? &none : d->payload.data(), (uint32_t)d->metadata.size(), d->metadata.c_str());
    }
}

// #endregion

// #region Region details

DFX_API void dfx_frame_get_region_names(Frame* frame, const char* face_id, dfx_string_callback handler,
                                        void* client_data, dfx_error** out_error)
{
    if (std::vector<Region>* regions = FaceRegions(frame, face_id, out_error))
    {
        for (const Region& region : *regions)
        {
            handler(client_data, region.name.c_str());
        }
    }
}

DFX_API void dfx_frame_get_region_polygon(Frame* frame, const char* face_id, const char* region_name,
                                          dfx_point_callback handler, void* client_data, dfx_error** out_error)
{
    if (const Region* region = FindRegion(frame, face_id, region_name, out_error))
    {
        const Rect& r = region->rect;
        handler(client_data, r.x, r.y);
        handler(client_data, r.x + r.w, r.y);
        handler(client_data, r.x + r.w, r.y + r.h);
        handler(client_data, r.x, r.y + r.h);
    }
}

DFX_API int dfx_frame_get_region_int_property(Frame* frame, const char* face_id, const char* region_name,
                                              const char* property, dfx_error** out_error)
{
    const Region* region = FindRegion(frame, face_id, region_name, out_error);
    if (!region)
    {
        return 0;
    }
    std::map<std::string, int> properties = {
        {"width", region->rect.w}, {"height", region->rect.h}, {"pixel_count", region->rect.w * region->rect.h}};
    auto found = properties.find(Text(property));
    if (found == properties.end())
    {
        Fail(out_error, "Unknown region property '" + Text(property) + "'.");
        return 0;
    }
    return found->second;
}

// 256 bins of 32-bit counts, as one row of 4-byte (TYPE_8UC4) cells in GRAY order.
DFX_API void dfx_frame_get_region_histogram(Frame* frame, const char* face_id, const char* region_name,
                                            dfx_matrix_callback handler, void* client_data, dfx_error** out_error)
{
    const Region* region = FindRegion(frame, face_id, region_name, out_error);
    if (!region)
    {
        return;
    }
    uint32_t bins[256] = {0};
    for (int y = region->rect.y; y < region->rect.y + region->rect.h; y++)
    {
        for (int x = region->rect.x; x < region->rect.x + region->rect.w; x++)
        {
            bins[(int)Gray(*frame, x, y)]++;
        }
    }
    handler(client_data, 1, 256, 24, sizeof bins, bins, 9);
}

// #endregion

// #region Frame quality

DFX_API dfx_bool dfx_frame_get_quality_metrics(Frame* frame, float iso, float exposure, int array_size, float* array,
                                               int* number_metrics)
{
    return Metrics(frame, false, array_size, array, number_metrics);
}

DFX_API dfx_bool dfx_frame_get_optical_quality_metrics(Frame* frame, int array_size, float* array,
                                                       int* number_metrics)
{
    return Metrics(frame, true, array_size, array, number_metrics);
}

DFX_API dfx_bool dfx_frame_get_star_rating(Frame* frame, int feedback_max_size, char* feedback_response, int* rating)
{
    return Rate(frame, false, feedback_max_size, feedback_response, rating);
}

DFX_API dfx_bool dfx_frame_get_optical_quality_rating(Frame* frame, int feedback_max_size, char* feedback_response,
                                                      int* rating)
{
    return Rate(frame, true, feedback_max_size, feedback_response, rating);
}

// #endregion

// #region User information

DFX_API dfx_bool dfx_collector_set_face_attribute_with_enum(Collector* collector, const char* face_id, int key,
                                                            int value, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !Identified(face_id, out_error))
    {
        return 0;
    }
    bool accepted = (key == 1 && value >= 1 && value <= 3) || (key == 8 && value >= 4 && value <= 6);
    if (!collector->Refuse(accepted, "Attribute " + std::to_string(key) + " does not take value " +
                                         std::to_string(value) + "."))
    {
        return 0;
    }
    collector->users[face_id][kUserAttributes[key]] = kUserValues[value];
    return 1;
}

DFX_API dfx_bool dfx_collector_set_face_attribute_with_value(Collector* collector, const char* face_id, int key,
                                                             double value, dfx_error** out_error)
{
    if (!Handle(collector, out_error) || !Identified(face_id, out_error))
    {
        return 0;
    }
    bool accepted = (key >= 2 && key <= 4 && value > 0) || (key >= 5 && key <= 7 && (value == 0 || value == 1));
    char text[32];
    snprintf(text, sizeof text, "%g", value);
    if (!collector->Refuse(accepted, "Attribute " + std::to_string(key) + " does not take value " + text + "."))
    {
        return 0;
    }
    collector->users[face_id][kUserAttributes[key]] = text;
    return 1;
}

// #endregion

// #region Measurement results

DFX_API MeasurementResult* dfx_collector_decode_measurement_result(Collector* collector, uint32_t buflen,
                                                                   const uint8_t* responsebuf, dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return nullptr;
    }
    if (!buflen || !responsebuf)
    {
        Fail(out_error, "The measurement result is empty.");
        return nullptr;
    }
    auto result = std::make_unique<MeasurementResult>();
    std::istringstream lines(std::string(responsebuf, responsebuf + buflen));
    std::string line;
    for (int number = 1; std::getline(lines, line); number++)
    {
        std::istringstream in(line);
        std::string word, key, name, value;
        if (!(in >> word))
        {
            continue;
        }
        bool ok = false;
        if (word == "error")
        {
            ok = (bool)std::getline(in >> std::ws, value);
            result->error_code = value;
            result->valid = false;
        }
        else if (word == "property")
        {
            ok = in >> key && std::getline(in >> std::ws, value);
            result->properties[key] = value;
        }
        else if (word == "data" && in >> key)
        {
            std::vector<double>& values = FindOrAdd(result->data, key).values;
            for (double v; in >> v;)
            {
                values.push_back(v);
            }
            ok = in.eof();
        }
        else if (word == "data-property")
        {
            ok = in >> key >> name && std::getline(in >> std::ws, value);
            FindOrAdd(result->data, key).properties[name] = value;
        }
        if (!ok)
        {
            Fail(out_error, "Line " + std::to_string(number) + " is not a measurement result item: '" + line + "'.");
            return nullptr;
        }
    }
    return result.release();
}

DFX_API dfx_bool dfx_measurement_result_destroy(MeasurementResult* result)
{
    delete result;
    return result != nullptr;
}

DFX_API dfx_bool dfx_measurement_result_is_valid(MeasurementResult* result, dfx_error** out_error)
{
    return Handle(result, out_error) && result->valid;
}

DFX_API void dfx_measurement_result_get_error_code(MeasurementResult* result, dfx_string_callback handler,
                                                   void* client_data, dfx_error** out_error)
{
    if (Handle(result, out_error))
    {
        handler(client_data, result->error_code.c_str());
    }
}

DFX_API void dfx_measurement_result_get_measurement_property_keys(MeasurementResult* result,
                                                                  dfx_string_callback handler, void* client_data,
                                                                  dfx_error** out_error)
{
    if (Handle(result, out_error))
    {
        Keys(result->properties, handler, client_data);
    }
}

DFX_API void dfx_measurement_result_get_measurement_property(MeasurementResult* result, const char* key,
                                                             dfx_string_callback handler, void* client_data,
                                                             dfx_error** out_error)
{
    if (Handle(result, out_error))
    {
        GetValue(result->properties, key, handler, client_data, out_error);
    }
}

DFX_API void dfx_measurement_result_get_measurement_data_keys(MeasurementResult* result, dfx_string_callback handler,
                                                              void* client_data, dfx_error** out_error)
{
    if (Handle(result, out_error))
    {
        Keys(result->data, handler, client_data);
    }
}

DFX_API MeasurementData* dfx_measurement_result_get_measurement_data(MeasurementResult* result, const char* key,
                                                                     dfx_error** out_error)
{
    if (!Handle(result, out_error))
    {
        return nullptr;
    }
    MeasurementData* data = Find(result->data, Text(key));
    return data ? new MeasurementData(*data) : nullptr;
}

DFX_API dfx_bool dfx_measurement_data_destroy(MeasurementData* data)
{
    delete data;
    return data != nullptr;
}

DFX_API dfx_bool dfx_measurement_data_is_valid(MeasurementData* data, dfx_error** out_error)
{
    return Handle(data, out_error) && !data->values.empty();
}

DFX_API void dfx_measurement_data_get_data_property_keys(MeasurementData* data, dfx_string_callback handler,
                                                         void* client_data, dfx_error** out_error)
{
    if (Handle(data, out_error))
    {
        Keys(data->properties, handler, client_data);
    }
}

DFX_API void dfx_measurement_data_get_data_property(MeasurementData* data, const char* key,
                                                    dfx_string_callback handler, void* client_data,
                                                    dfx_error** out_error)
{
    if (Handle(data, out_error))
    {
        GetValue(data->properties, key, handler, client_data, out_error);
    }
}

DFX_API void dfx_measurement_data_get_data(MeasurementData* data, dfx_vector_double_callback handler,
                                           void* client_data, dfx_error** out_error)
{
    if (Handle(data, out_error) && !data->values.empty())
    {
        handler(client_data, (uint32_t)data->values.size(), data->values.data());
    }
}

DFX_API dfx_bool dfx_collector_set_cloud_results_feedback(Collector* collector, const char* json_cloud_results,
                                                          dfx_error** out_error)
{
    if (!Handle(collector, out_error))
    {
        return 0;
    }
    std::string text = Text(json_cloud_results);
    text.erase(0, text.find_first_not_of(" \t\r\n"));
    text.erase(text.find_last_not_of(" \t\r\n") + 1);
    if (!collector->Refuse(!text.empty(), "The cloud results are empty."))
    {
        return 0;
    }
    return collector->Refuse(text.front() == '{' && text.back() == '}', "The cloud results are not a JSON object.");
}

// #endregion
