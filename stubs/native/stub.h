/* Stand-in for the Windows and engine DLLs (kernel32, version, QAC, QPH, QTS): shared helpers. */
#ifndef STUB_H
#define STUB_H
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stddef.h>

#define ERR_OK 0u
#define ERR_GENERAL 0x80000000u
#define ERR_ACCESS_DENIED 0x80000002u
#define ERR_NOT_INITIALIZED 0xC0000004u
#define ERR_RANGE 0xC0000006u
#define ERR_FILE_DOES_NOT_EXIST 0xA0000006u
#define ERR_QAC_INVALID_PARAMETERS 0x88000005u
#define ERR_QPH_GENERAL 0x82000001u
#define ERR_QPH_INVALID_PARAMETERS 0x82000002u
#define ERR_QPH_CONFIG_EXISTS 0x82000004u
#define ERR_QPH_ADDRESS_DOES_NOT_EXIST 0x82000007u
#define MAXSESSIONS 64
#define ERRLEN 256

/* one lock for the whole library, released when the function returns */
extern pthread_mutex_t st_mu;
static inline void st_unlock(int *p) { (void)p; pthread_mutex_unlock(&st_mu); }
#define LOCKED pthread_mutex_lock(&st_mu); int st_lk __attribute__((cleanup(st_unlock))) = 0; (void)st_lk

uint32_t GetPrivateProfileString(const char *sect, const char *key, const char *def, char *buf, uint32_t size, const char *file);

void st_copy(char *dst, int n, const char *src);
void st_path(char *out, size_t n, const char *base, const char *name);
int st_inipath(char *out, size_t n, const char *ini, const char *sect, const char *key);
int st_csv(const char *path, int ncols, char ***rows);
void st_freecsv(char **rows, int nrows, int ncols);
void st_norm(char *out, size_t n, const char *s);
void st_phon(char *out, size_t n, const char *s);
char *st_u8(const uint16_t *w);
void st_u16(uint16_t *out, int max, const char *s);
uint32_t st_err(char *dst, uint32_t code, const char *fmt, ...);
uint32_t st_refuse(char *err, const char *engine);
#endif
