/* Stand-in for ole32.dll's CoCreateInstance and for the MC_DISP ActiveX control (an OCX on
   Windows) with its thermometer. The device's reading is the environment variable
   MC_DISP_TEMPERATURE, in degrees Celsius; AboutBox writes a line where Windows shows a dialog. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int HRESULT;
typedef struct
{
	unsigned int a;
	unsigned short b, c;
	unsigned char d[8];
} GUID;
typedef void ***Sink;

#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)
#define CONNECT_E_ADVISELIMIT ((HRESULT)0x80040201)
#define MAX_SINKS 64
#define IS(iid, guid) (memcmp(iid, &guid, sizeof(GUID)) == 0)

static const GUID IID_IUnknown = {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID__DMC_DISP = {0x9F506D7B, 0x9EA0, 0x43F6, {0xAF, 0xE3, 0x52, 0x27, 0x93, 0x77, 0x89, 0x67}};
static const GUID IID__DMC_DISPEvents = {0xB72823D6, 0x015A, 0x40D3, {0x9D, 0x5E, 0x24, 0x79, 0x04, 0xE0, 0xBE, 0x4B}};
static const GUID IID_IConnectionPointContainer = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0, 0xAA, 0, 0x34, 0x1D, 0x07}};
static const GUID IID_IConnectionPoint = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0, 0xAA, 0, 0x34, 0x1D, 0x07}};

typedef struct Control Control;

/* The control's IConnectionPointContainer, and its connection point, an identity of its own. */
typedef struct
{
	void **vtbl;
	Control *control;
} Face;

struct Control
{
	void **vtbl;
	Face container;
	Face point;
	int refs;
	int open;
	Sink sinks[MAX_SINKS];
};

static unsigned int AddRef(Control *control)
{
	return ++control->refs;
}

static unsigned int Release(Control *control)
{
	int refs = --control->refs;
	if (refs == 0)
	{
		free(control);
	}
	return refs;
}

static HRESULT Answer(void *face, Control *control, void **out)
{
	*out = face;
	if (face == NULL)
	{
		return E_NOINTERFACE;
	}
	AddRef(control);
	return 0;
}

static HRESULT QueryInterface(Control *control, const GUID *iid, void **out)
{
	if (IS(iid, IID_IUnknown) || IS(iid, IID__DMC_DISP))
	{
		return Answer(control, control, out);
	}
	return Answer(IS(iid, IID_IConnectionPointContainer) ? &control->container : NULL, control, out);
}

static HRESULT NotImplemented(void)
{
	return E_NOTIMPL;
}

static float Reading(Control *control)
{
	const char *value = getenv("MC_DISP_TEMPERATURE");
	return control->open && value ? strtof(value, NULL) : NAN;
}

static void AboutBox(Control *control)
{
	printf("MC_DISP ActiveX Control (thermometer)\n");
	fflush(stdout);
}

static void Open(Control *control)
{
	control->open = 1;
}

static int Check(Control *control)
{
	return control->open;
}

static void GetTemp(Control *control)
{
	float reading = Reading(control);
	for (int i = 0; control->open && i < MAX_SINKS; i++)
	{
		if (control->sinks[i])
		{
			((void (*)(Sink, float))(*control->sinks[i])[7])(control->sinks[i], reading);
		}
	}
}

static HRESULT ContainerQueryInterface(Face *face, const GUID *iid, void **out)
{
	return QueryInterface(face->control, iid, out);
}

static unsigned int FaceAddRef(Face *face)
{
	return AddRef(face->control);
}

static unsigned int FaceRelease(Face *face)
{
	return Release(face->control);
}

static HRESULT FindConnectionPoint(Face *face, const GUID *iid, void **out)
{
	if (Answer(IS(iid, IID__DMC_DISPEvents) ? &face->control->point : NULL, face->control, out))
	{
		return CONNECT_E_NOCONNECTION;
	}
	return 0;
}

static HRESULT PointQueryInterface(Face *face, const GUID *iid, void **out)
{
	return Answer(IS(iid, IID_IUnknown) || IS(iid, IID_IConnectionPoint) ? face : NULL, face->control, out);
}

static HRESULT Advise(Face *face, Sink unknown, int *cookie)
{
	for (int i = 0; i < MAX_SINKS; i++)
	{
		if (face->control->sinks[i] == NULL)
		{
			*cookie = i + 1;
			return ((HRESULT (*)(Sink, const GUID *, Sink *))(*unknown)[0])(unknown, &IID__DMC_DISPEvents, &face->control->sinks[i]);
		}
	}
	return CONNECT_E_ADVISELIMIT;
}

static HRESULT Unadvise(Face *face, int cookie)
{
	if (cookie < 1 || cookie > MAX_SINKS || face->control->sinks[cookie - 1] == NULL)
	{
		return CONNECT_E_NOCONNECTION;
	}
	Sink *sink = &face->control->sinks[cookie - 1];
	((unsigned int (*)(Sink))(**sink)[2])(*sink);
	*sink = NULL;
	return 0;
}

static void *ControlVtbl[] = {QueryInterface, AddRef, Release, NotImplemented, NotImplemented, NotImplemented, NotImplemented,
	AboutBox, Open, Check, Check, Check, Reading, GetTemp};
static void *ContainerVtbl[] = {ContainerQueryInterface, FaceAddRef, FaceRelease, NotImplemented, FindConnectionPoint};
static void *PointVtbl[] = {PointQueryInterface, FaceAddRef, FaceRelease, NotImplemented, NotImplemented, Advise, Unadvise, NotImplemented};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, unsigned int context, const GUID *iid, void **out)
{
	Control *control = calloc(1, sizeof(Control));
	control->vtbl = ControlVtbl;
	control->container = (Face){ContainerVtbl, control};
	control->point = (Face){PointVtbl, control};
	HRESULT hr = QueryInterface(control, iid, out);
	if (hr)
	{
		free(control);
	}
	return hr;
}
